/*
 * Declares the enumerations used to compose SQL statements: how conditions combine, comparison
 * operators, sort direction, union kind and summary function.
 */
using Alnovo.DB;
using Alnovo.DB.Interface;


namespace Alnovo.DB.DataLib {
    public enum SqlStmBitOperatorEnum {
        AND,
        OR
    }

    public enum SqlStmOperatorEnum {
        EQUAL,
        LIKE,
        NOT_EQUAL,
        GREATER_THAN,
        GREATER_EQUAL,
        LESS_THAN,
        LESS_EQUAL,
        IN,
        NOT_IN,
        BETWEEN,
        IS,
        IS_NOT,
        NOT_LIKE,
        EXISTS
    }

    public enum SortingDirectionEnum {
        ASC,
        DESC
    }

    public enum UnionEnum {
        UNION_ALL,
        UNION
    }

    /// <summary>
    /// NONE is the first member, so it is the default value of any uninitialized
    /// SummaryFunctionEnum.
    /// </summary>
    public enum SummaryFunctionEnum {
        NONE,
        AVG,
        COUNT,
        MAX,
        MIN,
        SUM
    }

}
