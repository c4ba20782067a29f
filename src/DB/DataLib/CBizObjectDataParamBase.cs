using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
    /// <summary>
    /// Carries the adapter, the business object and a caller-defined parameter to a callback in one
    /// value.
    /// </summary>
    public class CGenericBizObjectDataParamBase<BIZ_OBJECT_TYPE, PARAM_TYPE> where BIZ_OBJECT_TYPE : class
    {
        //This is a parameter that allows user to access to the adapter object.
        public CAdapter adapter { get; set; }

        //This is a parameter that allows user to access to the business object.
        public BIZ_OBJECT_TYPE biz_object { get; set; }

        //This is a parameter that passes along the parameter object to the function that allows user to get access to the parameter object.
        public PARAM_TYPE parameter { get; set;}
    }

    /// <summary>
    /// An untyped form for callers that do not use generics.
    /// </summary>
    public class CBizObjectDataParamBase : CGenericBizObjectDataParamBase<object, object>
    {
    }
}
