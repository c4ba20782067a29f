/*
 * Declares a type that supplies its own CMetaInfo when asked.
 */
namespace Alnovo.DB.DataLib {
    public interface ILoadMetaInfo {

        CMetaInfo LoadMetaInfo();
    }
}
