/*
 * Keeps a ulong count together with the time it last changed, each held in its own CSyncVariable.
 * Increment does its read-add-write inside _count.RunProcess and then stamps the time outside that
 * block. The Count setter stores the value and stamps the time. Clear sets the time back to
 * DateTime.MinValue, which readers can test as "never set".
 */
using System;
using Alnovo.Threading;

namespace Alnovo.Process
{
    //--------------------------
    //counter-based
    public class CProcessRuntimeCounterInfo
    {
        CSyncVariable<DateTime> _last_modified_on = new CSyncVariable<DateTime>();
        CSyncVariable<ulong> _count = new CSyncVariable<ulong>();

        public ulong Count
        {
            get { return _count.GetValue(); }
            set
            {
                _count.SetValue(value);
                _last_modified_on.SetValue(DateTime.Now);
            }
        }

        public void Increment()
        {
            _count.RunProcess(() =>
            {
                try
                {
                    ulong lVal = _count.GetValue();
                    lVal++;
                    _count.SetValue(lVal);
                }
                catch
                {
                    _count.SetValue(1);
                }
            });

            _last_modified_on.SetValue(DateTime.Now);
        }

        public DateTime LastModifiedOn
        {
            get { return _last_modified_on.GetValue(); }
        }

        public void Clear()
        {
            _last_modified_on.SetValue(DateTime.MinValue); 
            _count.SetValue(0); 
        }

    }
}
