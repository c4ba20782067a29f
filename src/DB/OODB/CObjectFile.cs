/*
 * Stores serializable objects in one file as a singly linked chain of records that follows a fixed
 * 2048-byte master record at offset 0. Insert appends two things at end of file: a serialized
 * CRecordInfo header, then the object's BinaryFormatter bytes. It then links the previous last
 * header to the new one and rewrites the master record with the new last position and size.
 * Select, Delete and Update walk the chain from the header at offset 2048, load each active record
 * whose stored type equals the requested type exactly, and pass it to an IsMatchHandler callback
 * that decides whether it matches and whether the walk goes on. Delete only marks headers as
 * deleted, while Update overwrites in place when the new bytes have the same length and otherwise
 * deletes and appends. OpenFile must run before the record methods, which all share one stream
 * whose position the reader and writer move together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using Alnovo.Common;

namespace Alnovo.DB.OODB
{
    /*--------------------------------------*/
    /* CObjectFile
    /*--------------------------------------*/
    public class CObjectFile : IDisposable
    {
        /*------------------------------------------*/
        /* class data
        /*------------------------------------------*/
        private Stream _stream = null;
        /// <summary>
        /// Created lazily by InitBinaryFormatter and set back to null by CloseFile, so reopening
        /// builds a new formatter and runs OnInitBinaryFormatter again.
        /// </summary>
        private BinaryFormatter _binary_formatter = null;
        /// <summary>
        /// The reader and writer wrap the same _stream, so a seek through either one moves the
        /// position for both.
        /// </summary>
        private BinaryReader _binary_reader = null;
        private BinaryWriter _binary_writer = null;
        /// <summary>
        /// Reused buffer for reading and writing record headers; each call to
        /// GetRecordInfoMemoryStream resets its length, so only one header can be in flight at a
        /// time.
        /// </summary>
        private MemoryStream _record_info_memory = null;
        /// <summary>
        /// Reused buffer for the master record, sized to the 2048-byte master region before each
        /// read or write.
        /// </summary>
        private MemoryStream _master_record_info_memory = null;
        /// <summary>
        /// Scratch buffer used only to measure serialized sizes in GetObjectSize.
        /// </summary>
        private MemoryStream _obj_size_memory_stream = null;

        /// <summary>
        /// Callback for the walks: it receives the loaded object in match_obj.DataObject and
        /// returns true to select, delete or update that record, and it can set
        /// match_obj.ShouldContinue to false to stop the walk after the current record.
        /// </summary>
        public delegate bool IsMatchHandler(CMatch match_obj, object caller_parameters);

        /*------------------------------------------*/
        /* functions 
        /*------------------------------------------*/

        /*----------------------------------------*/
        /*  Dispose
        /*----------------------------------------*/
        public void Dispose()
        {
            // Closes the reader, writer and file first; the buffers released below are not tied to
            // the file.
            CloseFile();

            /*--- release the stream for the memory objects ---*/
            if (_record_info_memory != null)
            {
                _record_info_memory.Dispose();
                _record_info_memory = null;
            }
            if (_master_record_info_memory != null)
            {
                _master_record_info_memory.Dispose();
                _master_record_info_memory = null;
            }
        }

        /*----------------------------------------*/
        /*  OpenFile
        /*----------------------------------------*/
        public int OpenFile(string file_name)
        {
            // An existing file is opened for read and write, and a missing one is created; other
            // processes may only read while it is open.
            if (File.Exists(file_name))
            {
                _stream = File.Open(file_name, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            }
            else
            {
                _stream = File.Open(file_name, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }

            // Both wrappers are built on the same stream, so everything that follows depends on
            // saving and restoring _stream.Position around reads and writes.
            _binary_writer = new BinaryWriter(_stream);
            _binary_reader = new BinaryReader(_stream);
            InitBinaryFormatter();
            // Must follow InitBinaryFormatter because it may serialize a new master record;
            // returns 0 in every case that doesn't throw.
            VerifyMasterRecord();

            return 0;
        }

        /*----------------------------------------*/
        /*  CloseFile
        /*----------------------------------------*/
        public void CloseFile()
        {
            // Dropping the formatter here makes the next OpenFile call create a fresh one through
            // InitBinaryFormatter.
            if (_binary_formatter != null)
            {
                _binary_formatter = null;
            }
            if (_binary_reader != null)
            {
                // Closing the reader also closes the shared stream; the writer and stream are
                // still closed and disposed below, and each field is nulled so repeated calls do
                // nothing.
                _binary_reader.Close();
                _binary_reader = null;
            }
            if (_binary_writer != null)
            {
                _binary_writer.Close();
                _binary_writer = null;
            }
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }

        /*----------------------------------------*/
        /*  GetMasterRecordInfoSize
        /*----------------------------------------*/
        private int GetMasterRecordInfoSize()
        {
            // Size of the region reserved for the master record at offset 0. The first record
            // header always starts at this offset, so the serialized master must fit in 2048 bytes
            // or it would run into that header.
            return 2048;
        }

        /*----------------------------------------*/
        /*  VerifyMasterRecord
        /*----------------------------------------*/
        private void VerifyMasterRecord()
        {
            // Only an empty stream gets a master record; a non-empty file is used as found,
            // without checking its first 2048 bytes.
            if (_stream == null)
            {
                throw new Exception("The file has not been opened.");
            }

            CMasterRecordInfo mi = null;

            /******** 
             * Create Master Record in an empty (just created) file
             ********/
            if (_stream.Length == 0)
            {
                // The returned value is not used further; the point of the call is the 2048 bytes
                // it writes at offset 0.
                mi = CreateMasterRecordInfo();
            }
        }

        /*----------------------------------------*/
        /*  GetMasterRecordInfo
        /*----------------------------------------*/
        private CMasterRecordInfo GetMasterRecordInfo()
        {
            // Saves the caller's position and restores it in the finally block, so reading the
            // master record does not disturb a walk that is in progress.
            long pos = _stream.Position;
            try
            {
                /*************************/
                /* Go to the master position */
                /*************************/
                _stream.Position = 0;

                // GetMasterRecordInfoMemoryStream already sets Position to 0, so it is set again
                // only for clarity before the length is fixed to the master region size.
                MemoryStream memory = GetMasterRecordInfoMemoryStream();
                memory.Position = 0;
                // Setting the length to 2048 makes sure the buffer returned by GetBuffer holds at
                // least the whole master region, so the read below fills it in one call.
                memory.SetLength(GetMasterRecordInfoSize());

                BinaryReader br = _binary_reader;
                byte[] buffer = memory.GetBuffer();
                // The bytes land directly in the buffer, so the memory stream's position stays 0
                // and the deserialize below starts at the first byte; padding after the serialized
                // object is ignored.
                int iActualSize = br.Read(buffer, 0, (int)memory.Length);

                BinaryFormatter bf = _binary_formatter;
                // Throws if the region does not hold a serialized CMasterRecordInfo, for example
                // when the stream is shorter than expected.
                CMasterRecordInfo cmr = (CMasterRecordInfo)bf.Deserialize(memory);

                return cmr;
            }
            finally
            {
                // Runs whether the read succeeded or threw.
                _stream.Position = pos;
            }
        }

        /*----------------------------------------*/
        /*  UpdateMasterRecord
        /*----------------------------------------*/
        private void UpdateMasterRecord(CMasterRecordInfo mi)
        {
            // Saves and restores the stream position in the same way as GetMasterRecordInfo, so
            // Insert can rewrite the master without losing its place.
            long pos = _stream.Position;
            try
            {
                MemoryStream memory = GetMasterRecordInfoMemoryStream();
                memory.Position = 0;
                // Presetting the length to 2048 pads a shorter serialization with the buffer's
                // existing bytes, so exactly 2048 bytes are written unless the master outgrows
                // that region.
                memory.SetLength(GetMasterRecordInfoSize());

                BinaryFormatter f = _binary_formatter;

                memory.Position = 0;
                // Serialization starts at position 0 and overwrites only the leading bytes; the
                // stream length stays 2048 unless the object is larger.
                f.Serialize(memory, mi);

                BinaryWriter bw = _binary_writer;
                byte[] bb = memory.GetBuffer();
                int i = (int)memory.Length;

                // The master record always lives at offset 0; it is flushed at once because Insert
                // calls this last, after the header and data writes.
                bw.BaseStream.Seek(0, SeekOrigin.Begin);
                bw.Write(bb, 0, i);
                bw.Flush();
            }
            finally
            {
                _stream.Position = pos;
            }
        }

        /*----------------------------------------*/
        /*  CreateMasterRecordInfo
        /*----------------------------------------*/
        private CMasterRecordInfo CreateMasterRecordInfo()
        {
            // Called only for an empty stream, right after OpenFile built the formatter and
            // writer.
            BinaryWriter bw = _binary_writer;
            BinaryFormatter f = _binary_formatter;

            CMasterRecordInfo mi = new CMasterRecordInfo();
            // An empty file has no records yet, so the last position points to where the first
            // header will go, which is offset 2048.
            mi.LastRecordInfoPosition = GetMasterRecordInfoSize();

            // The buffer comes back at position 0 with a length of at least 512, so after
            // serialization its length is the larger of 512 and the serialized size.
            MemoryStream memory = GetMasterRecordInfoMemoryStream();
            f.Serialize(memory, mi);
            byte[] ba = memory.GetBuffer();

            /* memory stream resizes for some reason... */
            if (memory.Length < GetMasterRecordInfoSize())
            {
                // Padding to 2048 makes the new file exactly 2048 bytes long. The first Insert
                // then takes Stream.Length, 2048, as its header position, which matches the offset
                // GetFirstRecordInfo reads from.
                memory.SetLength(GetMasterRecordInfoSize());
                ba = memory.GetBuffer();
            }
            // Re-read after any padding so the whole region is written.
            int i = (int)memory.Length;

            // Flushing here puts the master on disk before any record is appended.
            bw.BaseStream.Seek(0, SeekOrigin.Begin);
            bw.Write(ba, 0, i);
            bw.Flush();

            return mi;
        }

        /*--------------------------------------------*/
        /*  GetMasterRecordInfoMemoryStream
        /*--------------------------------------------*/
        private MemoryStream GetMasterRecordInfoMemoryStream()
        {
            // Created once with a length of 512; later calls reuse the same instance, and callers
            // resize it as they need.
            if (_master_record_info_memory == null)
            {
                int size = 512;
                _master_record_info_memory = new MemoryStream();
                _master_record_info_memory.SetLength(size);
            }

            // Callers serialize from the start, so the position is reset on every call.
            _master_record_info_memory.Position = 0;
            return _master_record_info_memory;
        }

        /*--------------------------------------------*/
        /*  GetRecordInfoMemoryStream
        /*--------------------------------------------*/
        private MemoryStream GetRecordInfoMemoryStream()
        {
            // 256 is the default header buffer size; UpdateRecordInfo relies on it.
            return GetRecordInfoMemoryStream(256);
        }

        /*--------------------------------------------*/
        /*  GetRecordInfoMemoryStream
        /*--------------------------------------------*/
        private MemoryStream GetRecordInfoMemoryStream(int iSize)
        {
            // One instance is shared by all header reads and writes; each call gives it a new
            // length.
            if (_record_info_memory == null)
            {
                _record_info_memory = new MemoryStream();
            }

            // A zero or negative size falls back to 256. This happens when a stored header size is
            // still 0, for example when FirstRecordInfoSize has not been set.
            if (iSize <= 0)
            {
                iSize = 256;
            }

            // The length is set before every use so that GetBuffer exposes at least iSize bytes
            // and a read fills exactly that much.
            _record_info_memory.SetLength(iSize);
            _record_info_memory.Position = 0;

            return _record_info_memory;
        }

        /*--------------------------------------------*/
        /*  GetCurrentRecordInfo
        /*--------------------------------------------*/
        private CRecordInfo GetCurrentRecordInfo(int iSize)
        {
            // Reads the header at the current stream position and restores that position
            // afterward, so the caller is left where it started.
            long pos = _stream.Position;
            try
            {
                /*****************/
                /* get the RecordInfo class 
                /****************/
                BinaryFormatter bf = _binary_formatter;

                /**********************/
                /* Now read the record info 
                /**********************/
                BinaryReader br = _binary_reader;

                MemoryStream memory = GetRecordInfoMemoryStream(iSize);
                byte[] buffer = memory.GetBuffer();
                // Reads up to iSize bytes from the shared reader into the memory buffer, which
                // advances the file position until the finally block resets it.
                int iActualSize = br.Read(buffer, 0, (int)memory.Length);
                // Zero bytes means the position is at or past end of file, which is how an empty
                // file yields no first record.
                if (iActualSize == 0)
                {
                    return null;
                }
                memory.Position = 0;

                CRecordInfo rec_info = null;
                try
                {
                    // A failed deserialize is written to the debug output and gives null, so
                    // callers see an unreadable header the same way as a missing one.
                    rec_info = (CRecordInfo)bf.Deserialize(memory);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("Proc: " + CFuncs.WhoCalledMe() + ", Exception: " + ex.Message);
                }

                return rec_info;
            }
            finally
            {
                // Runs on every return path, including the early null return.
                _stream.Position = pos;
            }
        }

        /*--------------------------------------------*/
        /*  GetRecordInfo
        /*--------------------------------------------*/
        private CRecordInfo GetRecordInfo(long position_in_bytes, int size)
        {
            // Seeks to the given offset and then restores the caller's position, so record headers
            // can be fetched during a walk without moving the data reads.
            long pos = _stream.Position;
            try
            {
                /******************************/
                /* Move to the specified position
                /******************************/
                _stream.Position = position_in_bytes;

                // GetCurrentRecordInfo also saves and restores the position, so the offset set
                // above is the position it reads from.
                CRecordInfo rec_info = GetCurrentRecordInfo(size);
                return rec_info;
            }
            finally
            {
                _stream.Position = pos;
            }
        }

        /*--------------------------------------------*/
        /*  GetFirstRecordInfo
        /*--------------------------------------------*/
        private CRecordInfo GetFirstRecordInfo()
        {
            // The first header always starts right after the 2048-byte master region.
            int size = GetMasterRecordInfoSize();

            CMasterRecordInfo mi = GetMasterRecordInfo();
            // The size is read from the master record, so the master must be readable before any
            // walk can begin.
            int iRecordInfoSize = mi.FirstRecordInfoSize;

            // Returns null when nothing has been written past offset 2048, which is how an empty
            // store shows up.
            CRecordInfo r = GetRecordInfo(size, iRecordInfoSize);
            return r;
        }

        /*--------------------------------------------*/
        /*  GetLastRecordInfo
        /*--------------------------------------------*/
        private CRecordInfo GetLastRecordInfo(CMasterRecordInfo mi)
        {
            // Reads the chain's tail from the master record so Insert can link a new record
            // without walking the chain.
            long iLastRecInfoPos = mi.LastRecordInfoPosition;
            int iLastRecInfoSize = mi.LastRecordInfoSize;

            // Returns null when the stored size is not positive or the position is not inside the
            // file. Insert treats that case as "no records yet" and records the first header's
            // size instead of linking.
            if (iLastRecInfoPos < _stream.Length && iLastRecInfoSize > 0)
            {
                CRecordInfo rec_info = GetRecordInfo(iLastRecInfoPos, iLastRecInfoSize);
                return rec_info;
            }

            return null;
        }

        /*--------------------------------------------*/
        /*  UpdateRecordInfo
        /*--------------------------------------------*/
        private bool UpdateRecordInfo(CRecordInfo rec_info)
        {
            // Flushes at once; Delete and Update use this form so each state change reaches the
            // file right away.
            return UpdateRecordInfo(rec_info, true);
        }

        /*--------------------------------------------*/
        /*  UpdateRecordInfo
        /*--------------------------------------------*/
        private bool UpdateRecordInfo(CRecordInfo rec_info, bool bFlush)
        {
            // The shared buffer is preset to 256 bytes, so the bytes written are the larger of 256
            // and the serialized header size.
            MemoryStream m = GetRecordInfoMemoryStream();
            // Serializes from position 0 of the freshly reset buffer.
            _binary_formatter.Serialize(m, rec_info);

            /**********************************************
             * Move to the specified position in the file
             **********************************************/
            _binary_writer.BaseStream.Position = rec_info.Position;

            /***************************
             * Save the record 
             ***************************/
            byte[] bf = m.GetBuffer();
            // The header is written at its own Position. Insert writes the data afterward at
            // Position + RecordInfoSize, so the data overwrites any buffer bytes that run past the
            // header's measured size.
            _binary_writer.Write(bf, 0, (int)m.Length);

            // Insert passes false and leaves the flush to UpdateMasterRecord, which is the last
            // write of an insert.
            if (bFlush)
            {
                _binary_writer.Flush();
            }

            return true;
        }

        /*--------------------------------------------*/
        /*  GetCurrentDataObject
        /*--------------------------------------------*/
        private object GetCurrentDataObject(int data_size)
        {
            // A new stream is made for each object, sized exactly to the stored DataSize, so the
            // deserialize starts at position 0 over just that record's bytes.
            MemoryStream memory = new MemoryStream();
            memory.SetLength(data_size);
            byte[] buffer = memory.GetBuffer();

            // Reads from the current shared position, which the caller must have set to Position +
            // RecordInfoSize. Unlike the header readers, it leaves the position after the data.
            int iActualSize = _binary_reader.Read(buffer, 0, (int)memory.Length);
            // Throws if the bytes are not a valid serialized object; the walks in Delete and
            // Update turn such an exception into a false result.
            object o = _binary_formatter.Deserialize(memory);

            return o;
        }

        /*--------------------------------------------*/
        /*  Insert
        /*--------------------------------------------*/
        public void Insert(object data_object)
        {
            /************************
             * create the object stream
             ************************/
            BinaryWriter bw = _binary_writer;

            // The local stream holds only the object's serialized bytes and is disposed when the
            // insert ends.
            using (MemoryStream memory = new MemoryStream())
            {
                /**************************
                 * Get the endof file position 
                 **************************/
                long length = _stream.Length;

                /***********************
                 * gget the serialized 
                 * stream from the data object
                 ***********************/
                _binary_formatter.Serialize(memory, data_object);

                /*************************
                 * Generate a record info object
                 *************************/
                CRecordInfo rec_info = new CRecordInfo();
                // DataSize is the object's exact serialized length, which GetCurrentDataObject
                // later reads back byte for byte.
                rec_info.DataSize = (int)memory.Length;
                // The new header goes at the current end of file. For the first insert into a new
                // file this is 2048, because CreateMasterRecordInfo padded the master region to
                // that length.
                rec_info.Position = length;
                rec_info.DataObjectType = data_object.GetType();
                // Measures this header by serializing it. The size depends on the stored Type, so
                // it is found per record rather than fixed; it gives the offset of the data,
                // Position + RecordInfoSize.
                rec_info.RecordInfoSize = GetObjectSize(rec_info);

                int size = rec_info.RecordInfoSize;

                // Writes the header first without flushing; the data is written after it at the
                // measured offset.
                UpdateRecordInfo(rec_info, false);

                /*************************
                 * Insert the record 
                 *************************/
                length += size;

                /************************
                 * Convert the memory str to buffer
                 ************************/
                byte[] ba = memory.GetBuffer();
                // From here on, size holds the data length instead of the header size.
                size = (int)memory.Length;

                /**********************************
                 * Position the current pointer to eof
                 **********************************/
                bw.BaseStream.Position = length;
                // The data starts right after the measured header, so a later read at Position +
                // RecordInfoSize for DataSize bytes finds exactly these bytes.
                bw.Write(ba, 0, size);

                /***********************************************************
                 * update the next record informaton of the last record info.
                 ***********************************************************/
                CMasterRecordInfo mi = GetMasterRecordInfo();
                // The master is read after the new record is written, but it still names the
                // previous tail, because the master is only updated at the end of this method.
                CRecordInfo rec_info_last = GetLastRecordInfo(mi);
                if (rec_info_last != null)
                {
                    // Links the old tail to the new header; the walks stop at a header whose next
                    // position or next size is 0, so this is what makes the new record reachable.
                    rec_info_last.NextRecordInfoPosition = rec_info.Position;
                    rec_info_last.NextRecordInfoSize = rec_info.RecordInfoSize;
                    UpdateRecordInfo(rec_info_last, false);
                }
                else
                {
                    /*** There has not been any value record info in this file ***/
                    mi.FirstRecordInfoSize = rec_info.RecordInfoSize;
                }

                // The new record becomes the tail. Rewriting the master last, with a flush,
                // commits the whole insert.
                mi.LastRecordInfoPosition = rec_info.Position;
                mi.LastRecordInfoSize = rec_info.RecordInfoSize;
                UpdateMasterRecord(mi);
            }
        }

        /*--------------------------------------------*/
        /*  Select
        /*--------------------------------------------*/
        public List<object> Select(Type type)
        {
            // With no callback, every active record of exactly this type is returned.
            return Select(type, null);
        }

        /*--------------------------------------------*/
        /*  Select
        /*--------------------------------------------*/
        public List<object> Select(Type type, IsMatchHandler should_add_proc)
        {
            // The callback decides which records are returned.
            return Select(type, should_add_proc, null);
        }

        /*--------------------------------------------*/
        /*  Select
        /*--------------------------------------------*/
        public List<object> Select(Type type, IsMatchHandler should_add_proc, object caller_parameters)
        {
            // Throws on a null type.
            if (type == null)
            {
                throw new ArgumentNullException("'type' parameter cannot be blank.");
            }

            // Filled in chain order, which is the order the records were inserted.
            List<object> l = new List<object>();

            // The master record is read here, so this throws if the file is not open.
            CRecordInfo rec_info = GetFirstRecordInfo();
            object data_object;
            bool bMatch;

            MemoryStream memory = new MemoryStream();
            BinaryFormatter bf = _binary_formatter;
            BinaryReader br = _binary_reader;

            CMatch match_obj = new CMatch();

            // An empty store gives null, not an empty list, and callers must check for it. A store
            // that has records but none matching gives an empty list.
            if (rec_info == null)
            {
                // No record in this file
                return null;
            }

            try
            {
                do
                {
                    // Deleted records stay in the chain and are skipped here.
                    if (rec_info.RecordState == RecordStateEnum.active)
                    {
                        // Only an exact type match counts; objects of derived types stored under
                        // their own type are not returned.
                        if (rec_info.DataObjectType == type)
                        {
                            // Seeks past the header to the data; the header methods restore the
                            // position, so this seek is what GetCurrentDataObject reads from.
                            br.BaseStream.Position = rec_info.Position + rec_info.RecordInfoSize;
                            data_object = GetCurrentDataObject(rec_info.DataSize);

                            if (data_object != null)
                            {
                                bMatch = true;

                                // Without a callback, each loaded object is added and the continue
                                // flag below is left as it is.
                                if (should_add_proc != null)
                                {
                                    match_obj.DataObject = data_object;
                                    // Reset before each call so a false value from the previous
                                    // record does not carry over.
                                    match_obj.ShouldContinue = true;    /* default to continue */
                                    bMatch = should_add_proc(match_obj, caller_parameters);
                                }

                                // The object is added before the stop check, so the record on
                                // which the callback stops the walk is still included when it
                                // matched.
                                if (bMatch)
                                {
                                    l.Add(data_object);
                                }

                                if (!match_obj.ShouldContinue)
                                {
                                    /*** O.K.Returned false ***/
                                    break;
                                }
                            }
                        }
                    }

                    // Both the next position and the next size must be non-zero to go on; a new
                    // tail has both at 0, which ends the walk.
                    if (rec_info.NextRecordInfoPosition != 0 && rec_info.NextRecordInfoSize != 0)
                    {
                        // this record info is not the last one. get the next one.
                        rec_info = GetRecordInfo(rec_info.NextRecordInfoPosition, rec_info.NextRecordInfoSize);
                    }
                    else
                    {
                        // this record info is the last one.
                        rec_info = null;
                    }
                } while (rec_info != null);

                // Exceptions are not caught here; they pass to the caller after the finally block
                // runs.
                return l;
            }
            finally
            {
                if (memory != null)
                {
                    memory.Dispose();
                    memory = null;
                }
                data_object = null;
            }
        }

        /*--------------------------------------------*/
        /*  Delete
        /*--------------------------------------------*/
        public bool Delete(Type type, IsMatchHandler should_delete_proc)
        {
            // With a null callback, every active record of the type is marked deleted.
            return Delete(type, should_delete_proc, null);
        }

        /*--------------------------------------------*/
        /*  Delete
        /*--------------------------------------------*/
        public bool Delete(Type type, IsMatchHandler should_delete_proc, object caller_parameters)
        {
            // Throws on a null type; other failures during the walk show up as a false return
            // instead.
            if (type == null)
            {
                throw new ArgumentNullException("'type' parameter cannot be blank.");
            }

            // Same walk as Select, but matching records are marked rather than collected.
            CRecordInfo rec_info = GetFirstRecordInfo();
            bool bMatch;

            BinaryFormatter bf = _binary_formatter;
            BinaryReader br = _binary_reader;
            BinaryWriter bw = _binary_writer;

            MemoryStream memory = new MemoryStream();
            object data_object;
            CMatch match_obj = new CMatch();

            try
            {
                do
                {
                    // Records that are already deleted are not offered to the callback again.
                    if (rec_info.RecordState == RecordStateEnum.active)
                    {
                        if (rec_info.DataObjectType == type)
                        {
                            // Positions the shared stream at the data so the object can be shown
                            // to the callback before deletion.
                            _stream.Position = rec_info.Position + rec_info.RecordInfoSize;
                            data_object = GetCurrentDataObject(rec_info.DataSize);

                            if (data_object != null)
                            {
                                bMatch = true;
                                if (should_delete_proc != null)
                                {
                                    match_obj.DataObject = data_object;
                                    match_obj.ShouldContinue = true;    /* Default to continue */
                                    bMatch = should_delete_proc(match_obj, caller_parameters);
                                }

                                if (bMatch)
                                {
                                    // Deletion is logical: the header is rewritten with the new
                                    // state and the record keeps its bytes and its place in the
                                    // chain.
                                    rec_info.RecordState = RecordStateEnum.deleted;
                                    // Flushed at once, so records marked before a later failure
                                    // stay deleted even though the method then returns false.
                                    UpdateRecordInfo(rec_info);
                                }

                                // The stop check comes after the delete, so the record being
                                // looked at when the callback stops is still deleted if it
                                // matched.
                                if (!match_obj.ShouldContinue)
                                {
                                    /***Not continue***/
                                    break;
                                }
                            }
                        }
                    }

                    // The next header is read from disk, so the link written by an earlier Insert
                    // is followed.
                    if (rec_info.NextRecordInfoPosition != 0 && rec_info.NextRecordInfoSize != 0)
                    {
                        // this record info is not the last one. get the next one.
                        rec_info = GetRecordInfo(rec_info.NextRecordInfoPosition, rec_info.NextRecordInfoSize);
                    }
                    else
                    {
                        // this record info is the last one.
                        rec_info = null;
                    }
                } while (rec_info != null);

                // True means the walk finished or was stopped by the callback, whether or not
                // anything matched.
                return true;
            }
            catch
            {
                // Any exception during the walk, whether from reading, deserializing or the
                // callback, is swallowed and reported as false.
                return false;
            }
            finally
            {
                if (memory != null)
                {
                    memory.Dispose();
                    memory = null;
                }
                data_object = null;
            }
        }

        /*--------------------------------------------*/
        /*  Update
        /*--------------------------------------------*/
        public bool Update(object data_object, IsMatchHandler should_update_proc)
        {
            // With a null callback, every active record of the object's type is replaced with
            // data_object.
            return Update(data_object, should_update_proc, null);
        }

        /*--------------------------------------------*/
        /*  Update
        /*--------------------------------------------*/
        public bool Update(object data_object, IsMatchHandler should_update_proc, object caller_parameters)
        {
            // The stored type to match is taken from the new object itself.
            if (data_object == null)
            {
                throw new ArgumentNullException("'data_object' parameter cannot be blank.");
            }

            // Only records stored with exactly this runtime type are considered.
            Type t = data_object.GetType();

            CRecordInfo rec_info = GetFirstRecordInfo();
            bool bMatch;

            BinaryFormatter bf = _binary_formatter;
            BinaryReader br = _binary_reader;
            BinaryWriter bw = _binary_writer;

            MemoryStream memory = new MemoryStream();
            object current_data_object;
            byte[] ba;
            CMatch match_obj = new CMatch();

            try
            {
                do
                {
                    // Deleted records are skipped, including the ones this loop has just marked as
                    // replaced.
                    if (rec_info.RecordState == RecordStateEnum.active)
                    {
                        if (rec_info.DataObjectType == t)
                        {
                            // Loads the stored object so the callback can compare it with the new
                            // one.
                            _stream.Position = rec_info.Position + rec_info.RecordInfoSize;
                            current_data_object = GetCurrentDataObject(rec_info.DataSize);

                            if (current_data_object != null)
                            {
                                bMatch = true;
                                if (should_update_proc != null)
                                {
                                    match_obj.DataObject = current_data_object;
                                    match_obj.ShouldContinue = true;
                                    bMatch = should_update_proc(match_obj, caller_parameters);
                                }

                                // Because the buffer is reused for every match, its length is
                                // first cut back so an earlier, longer serialization does not stay
                                // counted. After serializing, the length is the larger of 100 and
                                // the new serialized size.
                                if (bMatch)
                                {
                                    // make sure MemoryStream length is temporarily less than record's DataSize.
                                    memory.SetLength(100);
                                    memory.Position = 0;
                                    _binary_formatter.Serialize(memory, data_object);
                                    ba = memory.GetBuffer();
                                    // An in-place write is only safe when the lengths are equal; a
                                    // longer object would overwrite the next header, and a shorter
                                    // one would not match DataSize.
                                    if (memory.Length == rec_info.DataSize)
                                    {
                                        // Overwrites only the data bytes; the header, its link and
                                        // its DataSize stay valid.
                                        _stream.Position = rec_info.Position + rec_info.RecordInfoSize;
                                        _binary_writer.Write(ba, 0, (int)memory.Length);
                                    }
                                    else
                                    {
                                        // 削除してINSERT と同じ
                                        rec_info.RecordState = RecordStateEnum.deleted;
                                        // The old record is marked deleted and flushed before the
                                        // new copy is appended.
                                        UpdateRecordInfo(rec_info);

                                        // Appends at end of file and relinks the tail. Headers are
                                        // read from disk as the walk goes on, so this new record
                                        // can be reached later in the same walk unless the current
                                        // record was the tail.
                                        Insert(data_object);
                                    }
                                }
                                // Checked after the update, so the record on which the callback
                                // stops is still replaced if it matched.
                                if (!match_obj.ShouldContinue)
                                {
                                    /***Not continue***/
                                    break;
                                }
                            }
                        }
                    }

                    // The in-memory header still holds the links read before any Insert. If the
                    // current record was the tail, its next position is 0 and the walk ends here.
                    if (rec_info.NextRecordInfoPosition != 0 && rec_info.NextRecordInfoSize != 0)
                    {
                        // this record info is not the last one. get the next one.
                        rec_info = GetRecordInfo(rec_info.NextRecordInfoPosition, rec_info.NextRecordInfoSize);
                    }
                    else
                    {
                        // this record info is the last one.
                        rec_info = null;
                    }
                } while (rec_info != null);

                // True whether or not any record matched.
                return true;
            }
            catch
            {
                // As in Delete, any failure is reported as false, and changes written before it
                // stay in the file.
                return false;
            }
            finally
            {
                if (memory != null)
                {
                    memory.Dispose();
                    memory = null;
                }
                current_data_object = null;
            }
        }

        /*--------------------------------------------*/
        /*  GetObjectSize
        /*--------------------------------------------*/
        public int GetObjectSize(Type type)
        {
            // Measures the serialized size of a new default instance, so the type needs a public
            // parameterless constructor or CreateInstance throws.
            if (_obj_size_memory_stream == null)
            {
                _obj_size_memory_stream = new MemoryStream();
            }

            // Creates the formatter if needed, so this works before OpenFile is called.
            InitBinaryFormatter();
            // The stream is cut to 10 bytes before reuse, so the reported size is the larger of 10
            // and the serialized length.
            _obj_size_memory_stream.SetLength(10);
            _obj_size_memory_stream.Position = 0;

            object o = Activator.CreateInstance(type);
            _binary_formatter.Serialize(_obj_size_memory_stream, o);
            byte[] ba = _obj_size_memory_stream.GetBuffer();
            // Exceptions from construction or serialization pass to the caller, unlike the object
            // overload.
            return (int)_obj_size_memory_stream.Length;
        }

        /*--------------------------------------------*/
        /*  GetObjectSize
        /*--------------------------------------------*/
        public int GetObjectSize(object obj)
        {
            if (_obj_size_memory_stream == null)
            {
                _obj_size_memory_stream = new MemoryStream();
            }

            InitBinaryFormatter();
            _obj_size_memory_stream.SetLength(10);
            _obj_size_memory_stream.Position = 0;

            // Insert uses this to measure each header, and the result becomes RecordInfoSize.
            try
            {
                _binary_formatter.Serialize(_obj_size_memory_stream, obj);
                byte[] ba = _obj_size_memory_stream.GetBuffer();
                return (int)_obj_size_memory_stream.Length;
            }
            catch
            {
                // A serialization failure gives 0 instead of throwing.
                return 0;
            }
        }

        /*--------------------------------------------*/
        /*  InitBinaryFormatter
        /*--------------------------------------------*/
        public void InitBinaryFormatter()
        {
            // Builds the formatter only once per open file; CloseFile clears it.
            if (_binary_formatter == null)
            {
                _binary_formatter = new BinaryFormatter();
                // The hook runs once, right after the formatter is created and before it is first
                // used, so a subclass can configure it here.
                OnInitBinaryFormatter(_binary_formatter);
            }
        }

        /*--------------------------------------------*/
        /*  OnInitBinaryFormatter 
        /*--------------------------------------------*/
        public virtual void OnInitBinaryFormatter(BinaryFormatter f)
        {
        }
    }

    /// <summary>
    /// Each record header is stored with BinaryFormatter, so any field added here changes the
    /// measured RecordInfoSize and the layout of newly written records.
    /// </summary>
    [Serializable]
    public class CRecordInfo
    {
        /// <summary>
        /// Constants are not serialized, so this value is not stored in the file.
        /// </summary>
        private const int _version = 1;

        private long _next_rec_info_pos = 0;
        private RecordStateEnum _rec_state = RecordStateEnum.active;
        private int _data_size = 0;
        private int _record_info_size = 0;
        /// <summary>
        /// Each instance gets a new Guid when created; there is no setter, so the value only
        /// changes when the header is deserialized.
        /// </summary>
        private Guid _record_uid = Guid.NewGuid();
        private long _pos = 0;
        private Type _data_object_type = null;
        /// <summary>
        /// Together with the next position, a value of 0 marks this header as the chain's tail.
        /// </summary>
        private int _next_rec_info_size = 0;

        public CRecordInfo()
        {
        }

        /// <summary>
        /// File offset of this header. The record's data begins at Position + RecordInfoSize.
        /// </summary>
        public long Position
        {
            get { return _pos; }
            set { _pos = value; }
        }
        /// <summary>
        /// File offset of the next header, or 0 when this is the last one.
        /// </summary>
        public long NextRecordInfoPosition
        {
            get { return _next_rec_info_pos; }
            set { _next_rec_info_pos = value; }
        }
        /// <summary>
        /// Serialized length of the next header, needed to read it.
        /// </summary>
        public int NextRecordInfoSize
        {
            get { return _next_rec_info_size; }
            set { _next_rec_info_size = value; }
        }
        /// <summary>
        /// Records marked deleted stay in the chain but are skipped by every walk.
        /// </summary>
        public RecordStateEnum RecordState
        {
            get { return _rec_state; }
            set { _rec_state = value; }
        }
        /// <summary>
        /// Exact length of the serialized data that follows the header.
        /// </summary>
        public int DataSize
        {
            get { return _data_size; }
            set { _data_size = value; }
        }
        /// <summary>
        /// Compared with == during the walks, so only an exact runtime type match is found.
        /// </summary>
        public Type DataObjectType
        {
            get { return _data_object_type; }
            set { _data_object_type = value; }
        }
        /// <summary>
        /// Measured length of this header, used as the offset from Position to the data.
        /// </summary>
        public int RecordInfoSize
        {
            get { return _record_info_size; }
            set { _record_info_size = value; }
        }
        /// <summary>
        /// Read-only; the value comes from construction or deserialization.
        /// </summary>
        public Guid RecordUID
        {
            get { return _record_uid; }
        }
        /// <summary>
        /// Static, so it is the same for every record and is not written with the header.
        /// </summary>
        public static int Version
        {
            get { return _version; }
        }
    }
}
