/*
 * Integer status codes and helpers that report whether an operation succeeded; OK and NO_ERROR are
 * both 0.
 */
namespace Alnovo.Common
{
    //provide function results to show an operation was success or fail
    public struct CFuncResult
	{
        public const int NO_ERROR = 0;
        public const int ERROR = 1;

        public const int OK = 0;

        /// <summary>
        /// A zero or negative row count maps to ERROR.
        /// </summary>
        public static int FromRowsAffected(int rows_affected)
        {
            if (rows_affected > 0)
            {
                return OK;
            }
            else
            {
                return ERROR;
            }
        }

        public static bool HasAffectedRows(int rows_affected)
        {
            return rows_affected > 0;
        }

        public static bool IsOK(int result)
        {
            // Any non-zero code counts as a failure.
            return result == OK;
        }

        public static bool IsNotOK(int result)
        {
            return !IsOK(result);
        }
	}													
}
