/*
 * Keeps a process-wide, lock-guarded pool of growable byte buffers, so code can borrow a buffer,
 * fill it and give it back instead of allocating a new one each time. ByteArray wraps a backing
 * array and a count of valid bytes. Append grows the array when needed and advances that count,
 * while GetData, ToString and ToArraySegment read only the first Length bytes.
 * ByteArrayPool.GetSpace hands out a free buffer, or a new one of DefaultBufferSize, and records
 * it as in use. ReturnSpace moves it back, first shrinking arrays that grew too large. A buffer
 * must not be touched after it is returned, because the next GetSpace may hand it to another
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Alnovo.Common;

namespace Alnovo.Common
{ 
    /// <summary>
    /// Capacity is the size of the backing array and Length is how many leading bytes hold data;
    /// bytes past Length are leftovers that the read methods ignore.
    /// </summary>
    public class ByteArray
    {
        private int _length;
        private byte[] _storage;

        /// <summary>
        /// Wraps the given array as-is, and Length starts at 0.
        /// </summary>
        internal ByteArray(byte[] buffer)
        {
            this._storage = buffer;
        }

        public static ByteArray CreateNew()
        {
            byte[] buff = new byte[ByteArrayPool.DefaultBufferSize];
            ByteArray b = new ByteArray(buff);
            return b;
        }

        public byte[] Storage
        {
            get
            {
                return _storage;
            }
        }

        /// <summary>
        /// Returns a fresh copy of only the valid bytes, so the result stays correct after the
        /// buffer goes back to the pool.
        /// </summary>
        public byte[] GetData()
        {
            byte[] buff = new byte[_length];
            Buffer.BlockCopy(_storage, 0, buff, 0, _length);
            return buff;
        }

        public int Capacity
        {
            get
            {
                return _storage.Length;
            }
        }

        public int Length
        {
            get
            {
                return _length;
            }
        }

        /// <summary>
        /// Sets Length directly with no range check, for bytes written through Storage rather than
        /// through Append.
        /// </summary>
        public void ChangeLength(int i)
        {
            _length = i;
        }

        /// <summary>
        /// ReturnSpace sets this and GetSpace clears it, so a second ReturnSpace of the same buffer
        /// is ignored instead of putting it into the free pool twice.
        /// </summary>
        internal bool already_return { get; set; }

        /// <summary>
        /// Zeroes only the valid bytes and then empties the buffer; ResetLength empties it without
        /// zeroing, so old bytes stay in the array.
        /// </summary>
        public void Clear()
        {
            Array.Clear(_storage, 0, _length);
            _length = 0;
        }

        public void ResetLength()
        {
            _length = 0;
        }

        /// <summary>
        /// Zero means back to DefaultBufferSize. Array.Resize copies the leading bytes into the new
        /// array, so contents up to the new size survive.
        /// </summary>
        public void Resize(int newByteSize)
        {
            if (newByteSize == 0)
            {
                Array.Resize(ref _storage, ByteArrayPool.DefaultBufferSize);
            }
            else
            {
                Array.Resize(ref _storage, newByteSize);
            }
        }

        /// <summary>
        /// Copies count bytes starting at data.Offset and grows the array to exactly the size
        /// needed, e.g. Capacity 2048, Length 2000 and count 100 resize it to 2100.
        /// </summary>
        public void Append(ArraySegment<byte> data, int count)
        {
            if (data.Count == 0 || count <= 0)
                return;

            if ((count + _length) > this.Capacity)
            {
                this.Resize(count + _length);
            }

            Buffer.BlockCopy(data.Array, data.Offset, _storage, _length, count);
            _length += count;
        }

        public void Append(string s)
        {
            if (s == null || s.Length == 0)
                return;

            // The UTF-8 size is measured first because it can exceed s.Length for non-ASCII text,
            // e.g. "é" is one char but two bytes.
            int byte_count = Encoding.UTF8.GetByteCount(s);
            if ((byte_count + _length) > this.Capacity)
            {
                this.Resize(byte_count + _length);
            }

            Encoding.UTF8.GetBytes(s, 0, s.Length, _storage, _length);
            _length += byte_count;
        }

        public override string ToString()
        {
            string s = Encoding.UTF8.GetString(_storage, 0, _length);
            return s;
        }

        public ArraySegment<byte> ToArraySegment()
        {
            byte[] b = this.GetData();
            return new ArraySegment<byte>(b);
        }
    }

    /// <summary>
    /// Each tracked buffer sits in at most one of the two lists, and _lock_obj guards both lists.
    /// </summary>
    public static class ByteArrayPool
    {
        static ByteArrayPool()
        {
            _free_pool = new List<ByteArray>(100);
            _in_use_list = new List<ByteArray>(100);
            ByteArrayPool.ShrinkAfterUse = true;
        }

        private static readonly object _lock_obj = new object();
        /// <summary>
        /// Read only when a buffer is created or reset with Resize(0), so changing
        /// DefaultBufferSize leaves existing buffers at their current size.
        /// </summary>
        private static int _bufferSize = (2 * 1024);
        private static int _shrinkMinSize = (5 * 1024 * 1024);

        private static List<ByteArray> _free_pool;
        private static List<ByteArray> _in_use_list;

        /// <summary>
        /// Default new byte array size.
        /// Default value is 2KB.
        /// If less than or equal 0, 4KB will be used.
        /// </summary>
        public static int DefaultBufferSize
        {
            get { return _bufferSize; }
            set
            {
                if (value <= 0)
                    value = 4 * 1024;

                _bufferSize = value;
            }
        }

        public static bool ShrinkAfterUse { get; set; }
        
        /// <summary>
        /// When returning bytes to the pool, 
        /// byte with size greater than ShrinkMinSize will resized to ByteArrayPool.DefaultBufferSize and reset the length to 0.
        /// If less than or equal 0, 5MB will be used.
        /// Default value for ShrinkMinSize is 5MB.
        /// </summary>
        public static int ShrinkMinSize
        {
            get { return _shrinkMinSize; }
            set
            {
                if (value <= 0)
                    value = 5 * 1024 * 1024;

                _shrinkMinSize = value;
            }
        }

        /// <summary>
        /// Get an empty byte array. 
        /// After use call ReturnSpace so that it 
        /// can be used by other byte array.
        /// </summary>
        /// <returns></returns>
        public static ByteArray GetSpace()
        {
            bool new_space = false;
            ByteArray b;
            lock (_lock_obj)
            {
                // Pool bookkeeping happens under the lock, while the length reset runs after it.
                // Free buffers are taken from the front of the list, and a newly created buffer
                // already has Length 0.
                if (_free_pool.Count == 0)
                {
                    b = ByteArray.CreateNew();
                    _in_use_list.Add(b);
                    new_space = true;
                }
                else
                {
                    b = _free_pool[0];
                    _free_pool.RemoveAt(0);
                    _in_use_list.Add(b);
                    new_space = false;
                }
            }
            
            if (!new_space)
            {
                b.ResetLength();
            }
            
            b.already_return = false;
            return b;
        }

        /// <summary>
        /// Return used byte array to the pool.
        /// </summary>
        /// <param name="b"></param>
        public static void ReturnSpace(ByteArray b)
        {
            if (b == null)
                return;

            if (b.already_return)
                return;

            // A buffer grown past ShrinkMinSize (5MB by default) goes back to DefaultBufferSize
            // and is emptied, so one large payload does not keep a big array alive in the pool.
            // Smaller buffers keep their size and contents.
            if(b.Capacity > ShrinkMinSize)
            {
                b.Resize(0);
                b.ResetLength();
            }

            lock (_lock_obj)
            {
                // List.Remove searches linearly. A buffer that is no longer in the in-use list,
                // for example after Clear, is still added to the free pool.
                _in_use_list.Remove(b);
                _free_pool.Add(b);
            }
            b.already_return = true;
        }

        public static int TotalInUse
        {
            get
            {
                int n = 0;
                lock (_lock_obj)
                {
                    n = _in_use_list.Count;
                }
                return n;
            }
        }

        /// <summary>
        /// Counts the free pool only, not the buffers handed out.
        /// </summary>
        public static int TotalAllocated
        {
            get
            {
                int n = 0;
                lock (_lock_obj)
                {
                    n = _free_pool.Count;
                }
                return n;
            }
        }

        /// <summary>
        /// Remove all byte in use list and the pool.
        /// </summary>
        public static void Clear()
        {
            // Drops the references to all tracked buffers. Buffers already handed out stay usable,
            // and returning one puts it into the emptied free pool.
            lock (_lock_obj)
            {
                _in_use_list.Clear();
                _free_pool.Clear();
            }
        }

               

        /// <summary>
        /// Encodes s as UTF-8 through a pooled buffer. The returned segment wraps the copy made by
        /// GetData, so returning the buffer in finally does not affect it. A null or empty s gives
        /// an empty segment, and if GetSpace throws, b is null and ReturnSpace ignores it.
        /// </summary>
        public static ArraySegment<byte> ToArraySegment(this string s)
        {
            ByteArray b = null;
            try
            {
                b = ByteArrayPool.GetSpace();
                b.Append(s);
                return b.ToArraySegment();
            }
            finally
            {
                ByteArrayPool.ReturnSpace(b);
            }
        }
    }
}
