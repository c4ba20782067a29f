/*
 * Lists the steps of a page's data flow, each returning an int.
 */
namespace Alnovo.Web {
    public interface IPageFlow {

        int Clear();

        int LoadScript();

        int RefreshData();

        int RefreshUI();

        int Save();

        int Delete();

        int ValidateInput();
    }
}
