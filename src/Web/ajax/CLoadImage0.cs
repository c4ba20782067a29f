using System;
using System.IO;
using System.Linq;
using Alnovo.Common;
using Alnovo.DB.DataLib;

namespace Alnovo.Web.ajax
{
    public partial class CLoadImage0
    {
        /// <summary>
        /// The image uploaded for id: the first file in GetUploadPath(true)/&lt;id&gt;/, with its
        /// time as rec_modified_on; null when there is none.
        /// </summary>
        public virtual CLoadImageInfo GetImageInfo(CAdapter ad, Guid id)
        {
            string sFolder = Path.Combine(CFuncs.GetUploadPath(true), id.GuidToStr());
            if (id.IsEmpty() || !CFuncs.IsFolderExists(sFolder)) return null;

            string sFile = Directory.GetFiles(sFolder).OrderBy(f => f).FirstOrDefault();
            if (sFile == null) return null;

            return new CLoadImageInfo() { file_name = Path.GetFileName(sFile), rec_modified_on = CFuncs.GetFileModificationTime(sFile) };
        }
    }
}
