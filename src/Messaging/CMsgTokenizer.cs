using System;
using Alnovo.Common;

namespace Alnovo.Messaging
{
  /// <summary>
  /// Collects appended text in a buffer and splits it into messages that start with '<see cref="MsgHeader"/>'.
  /// Every complete message (one that is followed by another header) is passed to '<see cref="OnFoundMsg"/>'.
  /// </summary>
  public class CMsgTokenizer
  {
    private string _sBuffer = string.Empty;
    private string _sMsg_header = string.Empty;
    public event OnFoundMsgHandler OnFoundMsg = null;

    public CMsgTokenizer()
    {
    }

    public string MsgHeader
    {
      set { _sMsg_header = value; }
      get { return _sMsg_header; }
    }

    public delegate void OnFoundMsgHandler(string sMsg);

    public void Append(string sBuffer)
    {
      _sBuffer += sBuffer;
      Analyze();
    }

    public bool IsBufferEmpty()
    { return _sBuffer.Length == 0; }

    public string GetBuffer()
    { return _sBuffer; }

    protected virtual void Analyze()
    {
      try
      {
        // With no header set, nothing is split and the whole appended text stays in the buffer.
        if (_sMsg_header.Length == 0) return;

        string s = _sBuffer;
        int nStart = 0;
        while (true)
        {
          nStart = s.IndexOf(_sMsg_header);
          if (nStart < 0)
          {
            // Any text before the first header is kept in the buffer, never passed on and never
            // dropped.
            _sBuffer = s;
            break;
          }
          // Searching from nStart + 1 finds the next header; a message is complete only once a
          // second header follows it, so the last message waits for more text.
          int nStart2 = s.IndexOf(_sMsg_header, nStart + 1);
          if (nStart2 < 0)
          {
            _sBuffer = s;
            break;
          }

          // For "HxxHyyH" with header "H" this yields "Hxx" and leaves "HyyH" for the next pass.
          string s_msg = s.Substring(nStart, nStart2 - nStart);
          s = s.Substring(nStart2);

          if (OnFoundMsg != null)
            OnFoundMsg(s_msg);
        }
      }
      catch (Exception ex)
      {
        CLogEx.AppendError(ex);
      }
    }
  }
}
