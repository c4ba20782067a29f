/*
 * HTTP handler that serves a stored image for a GUID given in the query string. Each request
 * extracts arguments, runs a security check and looks up the file name and record time. It then
 * resolves a path under the upload folder or falls back to a default image. Finally it either
 * answers 304 when the browser's cached copy is current or writes the file bytes with a content
 * type and Last-Modified header. The V2 delegates, when set, replace SecurityCheckpoint and
 * GetImageInfo. Two exception types map to 403 and 400; other errors are only logged.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.IO;
using System.Collections.Generic;

using Alnovo.Common;
using Alnovo.DB;
using Alnovo.DB.DataLib;
using Alnovo.ComponentModel;

namespace Alnovo.Web.ajax
{
    /// <summary>
    /// When this reaches ProcessRequest, the response becomes 403 with the message as the status
    /// description.
    /// </summary>
    public class CLoadImagePermissionDenyException : Exception
    {
        public CLoadImagePermissionDenyException(string msg)
            : base(msg)
        {
        }
    }

    /// <summary>
    /// When this reaches ProcessRequest, the response becomes 400 with the message as the status
    /// description.
    /// </summary>
    public class CLoadImageException : Exception
    {
        public CLoadImageException(string msg)
            : base(msg)
        {
        }
    }

    /// <summary>
    /// Like the file's own time, rec_modified_on must match the If-Modified-Since time for a 304
    /// answer.
    /// </summary>
    public class CLoadImageInfo
    {
        public string file_name { set; get; }
        public DateTime rec_modified_on { set; get; }
    }

	public partial class CLoadImage0 : IHttpHandler
	{
        public const string UNKNOWN_PHOTO = "~/images/unknown.png";
        /// <summary>
        /// Shared by all handler instances; read from config once and then kept.
        /// </summary>
        private static bool? _log_operation = null;

        /// <summary>
        /// When set, used instead of GetImageInfo; it receives the context and parsed args rather
        /// than only the id.
        /// </summary>
        public Func<CAdapter, HttpContext, CLoadImageArgs, CLoadImageInfo> GetImageInfoV2 = null;
        /// <summary>
        /// When set, used instead of SecurityCheckpoint.
        /// </summary>
        public Func<CAdapter, HttpContext, CLoadImageArgs, bool> SecurityCheckpointV2 = null;

        public void ProcessRequest(HttpContext context)
		{
            try
            {
                #region initialize
                CLoadImageArgs args = new CLoadImageArgs() { ctx = context };
                ExtractArgs(context, args);
                #endregion

                using (CAdapter ad = new CAdapter())
                {
                    #region security checkpoint
                    LogMessage("Security checkpoint..");
                    if (this.SecurityCheckpointV2 != null)
                    {
                        if (this.SecurityCheckpointV2(ad, context, args).IsFalse())
                        {
                            LogMessage("SecurityCheckpointV2() => access deny");
                            // A refusal writes the plain text access_deny with the normal status
                            // code rather than an error status.
                            CWebFuncs.ItsTextContent(context);
                            context.Response.Write("access_deny");
                            return;
                        }
                    }
                    else
                    {
                        if (SecurityCheckpoint(ad, args.id).IsFalse())
                        {
                            LogMessage("SecurityCheckpoint() => access deny");
                            CWebFuncs.ItsTextContent(context);
                            context.Response.Write("access_deny");
                            return;
                        }
                    }
                    #endregion

                    #region search the image info via given id
                    CLoadImageInfo image_info;
                    if (this.GetImageInfoV2 != null)
                    {
                        LogMessage("GetImageInfoV2()..");
                        image_info = this.GetImageInfoV2(ad, context, args);
                    }
                    else
                    {
                        LogMessage("GetImageInfo()..");
                        image_info = GetImageInfo(ad, args.id);
                    }

                    // A null result is replaced with an empty info so the checks below treat it as
                    // not found.
                    if (image_info.IsNotNull())
                    {
                        LogMessage("GetImageInfoV2().. image_infofile_name={0}".FormatString(image_info.file_name));
                    }
                    else
                    {
                        LogMessage("GetImageInfoV2()..image_info is NULL");
                        image_info = new CLoadImageInfo();
                    }

                    if (image_info.file_name.IsEmpty())
                    {
                        //if found nothing, return unknown.png
                        LogMessage("return unknown photo..");
                        image_info.file_name = context.Server.MapPath(UNKNOWN_PHOTO);
                    }
                    else
                    {
                        // Stored names are relative: the full path is the upload folder, then a
                        // folder named by the id, then the stored name.
                        image_info.file_name = Path.Combine(Path.Combine(CFuncs.GetUploadPath(true), args.id.GuidToStr()), image_info.file_name);
                    }
                    #endregion

                    //2014.06.23 - add cache
                    DateTime image_file_sys_modified_on = CFuncs.GetFileModificationTime(image_info.file_name);

                    #region found in the cache
                    try
                    {
                        // The browser sends back the Last-Modified value set at the end of an
                        // earlier response.
                        string http_cache_time = context.Request.Headers["If-Modified-Since"];

                        if (http_cache_time.IsNotEmpty())
                        {
                            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
                            // Parsed as RFC 1123 text and converted to local time to compare with
                            // local file times.
                            DateTime client_image_file_modified_on = DateTime.ParseExact(http_cache_time, "r", provider).ToLocalTime();

                            TimeSpan ssss = client_image_file_modified_on - image_file_sys_modified_on;

                            // The cast truncates toward zero, so any difference under one second
                            // either way, such as 0.8 s, counts as equal.
                            if ((int)ssss.TotalSeconds == 0)
                            {
                                #region check the record modified_on
                                ssss = client_image_file_modified_on - image_info.rec_modified_on;

                                // Both the file time and the record time must match, so a changed
                                // record with an unchanged file is sent again.
                                if ((int)ssss.TotalSeconds == 0)
                                {
                                    #region no need to load the file content
                                    context.Response.StatusCode = 304;
                                    context.Response.StatusDescription = "Not Modified";
                                    context.Response.SuppressContent = true;
                                    System.Diagnostics.Debug.WriteLine("{0}-use the cache image. exit loading photo. Image file name => {1}".FormatString(DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff"), image_info.rec_modified_on));
                                    return;
                                    #endregion
                                }
                                #endregion
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A malformed header is logged and the full image is sent.
                        CLogEx.AppendError(ex);
                    }
                    #endregion

                    #region load image via file name
                    byte[] result;

                    result = CFuncs.ReadFromFile_bytes(image_info.file_name);

                    //additional checking - image content
                    if (result == null || result.Length == 0)
                    {
                        try
                        {
                            //read from unknown.png 

                            image_info.file_name = CFuncs.GetAppDir();
                            image_info.file_name = Path.Combine(image_info.file_name, @"images\unknown.png");

                            LogMessage("return unknown photo (2)..");

                            if (image_info.file_name.IsFileExists())
                            {
                                result = CFuncs.ReadFromFile_bytes(image_info.file_name);
                            }
                        }
                        catch (Exception ex)
                        {
                            CLogEx.AppendError(ex);
                        }
                    }

                    //if fail to read from unknown.png, return whatever returned from database server
                    #endregion

                    System.Diagnostics.Debug.WriteLine("{0}-image file name => {1}".FormatString(DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff"), image_info.file_name));

                    CWebFuncs.AllowCrossDomainCall(context);
                    // The content type follows the final file name, so a fallback image gets
                    // image/png.
                    context.Response.ContentType = GetContentType(image_info.file_name);
                    context.Response.BinaryWrite(result);

                    //2014.06.23
                    context.Response.Cache.SetCacheability(HttpCacheability.Public);
                    // Last-Modified is the file time only, while the 304 test also needs the
                    // record time to match it.
                    context.Response.Cache.SetLastModified(image_file_sys_modified_on);
                }
            }
            catch (CLoadImagePermissionDenyException ex)
            {
                LogMessage("CLoadImagePermissionDenyException...Forbidden");

                context.Response.StatusCode = 403;
                context.Response.StatusDescription = ex.Message;
            }
            catch (CLoadImageException ex)
            {
                LogMessage("CLoadImageException...BadRequest");

                context.Response.StatusCode = 400;
                context.Response.StatusDescription = ex.Message;
            }
            catch (Exception ex)
            {
                CLogEx.AppendError(ex);
            }
		}

		/// <summary>
		/// False, so a new handler instance serves each request.
		/// </summary>
		public bool IsReusable
		{
			get
			{
				return false;
			}
		}

        /// <summary>
        /// Virtual so derived handlers can read more parameters, for example into args.Data; the id
        /// comes from the id parameter and the name from n.
        /// </summary>
        public virtual CLoadImageArgs ExtractArgs(HttpContext context, CLoadImageArgs args)
        {            
            args.id = context.Request["id"].ToGuid();
            args.name = context.Request["n"].ToStr();

            return args;
        }

		/// <summary>
		/// Matches the extension against a fixed list. An unknown extension is logged and yields an
		/// empty content type.
		/// </summary>
		private string GetContentType(string file_name)
		{
			string ret = string.Empty;

			if (file_name.IsNotEmpty())
			{
				string file_ext = CFuncs.GetFileExt(file_name);
			
				if (file_ext.IsEqual(".png"))
					ret = "image/png";
				else if (file_ext.IsEqual(".gif"))
					ret = "image/gif";
				else if (file_ext.IsEqual(".bmp"))
					ret = "image/bmp";
				else if (file_ext.IsIn(new string[] { ".jpg", ".jpeg" }))
					ret = "image/jpeg";
				else if (file_ext.IsEqual(".tiff"))
					ret = "image/tiff";
				else if (file_ext.IsEqual(".ico"))
					ret = "image/x-icon";
				else
				{
					System.Diagnostics.Debug.WriteLine("{0}-load image -> unknown file type => {1}".FormatString(DateTime.Now.ToString("d/MMM/yy @ HH:mm:ss.fff"), file_ext));
					CLogEx.AppendError("load image -> unknown file type => {0}".FormatString(file_ext));
				}
			}

			return ret;
		}

		/// <summary>
		/// The default allows every request; override it to restrict access.
		/// </summary>
		virtual public bool SecurityCheckpoint(CAdapter ad, Guid id)
		{
			return true;
		}

        /// <summary>
        /// Reads the log_photo_operation setting; a missing or empty value means off. The result is
        /// kept for the life of the process.
        /// </summary>
        private bool LogOperation()
        {
            if (_log_operation.HasValue.IsFalse())
            {
                string s = CFuncs.ReadConfig("log_photo_operation");

                if (s.IsEmpty())
                    s = "0";

                _log_operation = s.ToBool();
            }

            return _log_operation.Value;
        }

        public void LogMessage(string s)
        {
            if (LogOperation())
            {
                CLogEx.AppendAuditLog(s);
            }
        }
    }

    //2014.06.24 - indicate that this class is session-read-only
    public class CLoadImage : CLoadImage0, IReadOnlySessionState, IRequiresSessionState
    {
    }

    /// <summary>
    /// Data starts empty so delegates can exchange extra values without a null check.
    /// </summary>
    public class CLoadImageArgs
    { 
        public System.Web.HttpContext ctx { set; get; }
        public Guid id { set; get; }
        public string name { set; get; }

        public System.Collections.Generic.Dictionary<string, object> Data { set; get; }

        public CLoadImageArgs()
            : base()
        {
            this.Data = new Dictionary<string, object>();
        }
    }
}
