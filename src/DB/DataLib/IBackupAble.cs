namespace Alnovo.DB.DataLib
{
    /// <summary>
    /// A class whose old row CAdapter copies to its audit table (&lt;table&gt;_al) before an
    /// update or a delete.
    /// </summary>
    public interface IBackupAble
    {
    }
}
