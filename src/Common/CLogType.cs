namespace Alnovo.Common {
    using System;
    using System.ComponentModel;

    /// <summary>
    /// <para mbr="G">
    /// Class <b>CLogType</b> defines the log type.
    /// </para>
    /// </summary>
    /// <seealso cref="CFuncs" /> 
    /// 
    [DataObject(true)]
    public sealed class CLogType
    {
        /// <summary>
        /// Log Error.
        /// </summary>
        public const int Error = 1;

        /// <summary>
        /// Log Information.
        /// </summary>
        public const int Information = 2;

        /// <summary>
        /// Log Warning.
        /// </summary>
        public const int Warning = 3;

        /// <summary>
        /// Log Audit log.
        /// </summary>
        public const int AuditLog = 4;

        /// <summary>
        /// Type of critical logging.
        /// </summary>
        public const int Critical = 5;
    }
}
