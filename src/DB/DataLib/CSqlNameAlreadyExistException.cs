/*
 * Thrown by CSqlList.Add for an already registered name, which ends the message.
 */
using System;

namespace Alnovo.DB.DataLib
{
    public class CSqlNameAlreadyExistException : Exception
    {
        public CSqlNameAlreadyExistException(String sql_name)
            : base("The SQL name already exist in the registry: " + sql_name)
        { }
    }
}
