/*
 * Declares a hook that lets an object validate itself and report the result as a bool.
 */
namespace Alnovo.DB.Interface {
    public interface IOnValidate {

        bool OnValidate();
    }
}
