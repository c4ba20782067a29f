<%@ WebHandler Language="C#" Class="PhotoHandler" %>

/// <summary>
/// The image handler for signed-in users only: its security check refuses everyone else.
/// </summary>
public class PhotoHandler : Alnovo.Web.ajax.CLoadImage
{
    public PhotoHandler()
    {
        SecurityCheckpointV2 = (ad, context, args) => Alnovo.Common.CFuncs.GetCurrentUserObjByIUser() != null;
    }
}
