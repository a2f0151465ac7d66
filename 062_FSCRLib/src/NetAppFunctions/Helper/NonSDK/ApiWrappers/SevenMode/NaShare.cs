/*
 * Lists shares through a three-step iteration exchange on the connection. An init request returns
 * a tag and a record count, one next request asks for that many records under the tag, and an end
 * request closes the tag. mTag and mRecNum carry state from IterInit to the next and end requests,
 * so Enumerate must run IterInit first. Each share entry becomes an NaShareInfo that holds a mount
 * point and a share name.
 */
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.SevenMode
{
  public class NaShareEnumerator : BaseWrapper
{
  /// <summary>
  /// Tag returned by the init reply; it identifies the iteration in the next and end requests.
  /// </summary>
  private string mTag;
  /// <summary>
  /// Record count from the init reply, passed back so that a single next request fetches every
  /// record.
  /// </summary>
  private int mRecNum;

  private void IterInit()
    {
      IterInitMessage initMessage = new IterInitMessage();
      IterInitResultMessage resultMessage = new IterInitResultMessage(Connection.WriteRequest(initMessage));
      mTag = resultMessage.Tag;
      mRecNum = resultMessage.RecNum;
    }

    public ICollection<NaShareInfo> Enumerate()
    {
      IterInit();
      IterNextMessage nextMessage = new IterNextMessage(mRecNum, mTag);
      IterNextResultMessage resultMessage = new IterNextResultMessage(Connection.WriteRequest(nextMessage));
      // Shares parses the reply that was already received, so closing the iteration before reading
      // it does not affect the result.
      IterEnd();
      return resultMessage.Shares;
    }
    
    private void IterEnd()
    {
      IterEndMessage message = new IterEndMessage(mTag);
      NaResult result = Connection.WriteRequest(message).Result;
      // Only a Failed status throws; any other status is accepted.
      if(result.Status == NetAppResultStatus.Failed) {
        throw new NaException(result.Reason);
      }
    }

    private sealed class IterEndMessage : NaMessage
    {
      public IterEndMessage(string tag)
      {
		XmlElement rootElement = Xml.CreateElement(v.mv(912345775));
		// Uses the same element name that the Tag property of the init reply looks up.
		XmlElement tagElement = Xml.CreateElement(v.mv(912345974));
		tagElement.InnerText = tag;
		rootElement.AppendChild(tagElement);
	     
		Xml[v.mv(912344935)].AppendChild(rootElement);	      
      }
    }
    

    internal class IterInitMessage : NaMessage
    {
      public IterInitMessage()
      {
		XmlElement rootElement = Xml.CreateElement(v.mv(912345420));

		Xml[v.mv(912344935)].AppendChild(rootElement);
      }
    }

    internal class IterInitResultMessage : ResultMessage
    {
      public string Tag
      {
        get
        {
          Result.CheckStatus();
          return Xml.GetElementsByTagName(v.mv(912345974))[0].InnerText;
        }
      }

      public int RecNum
      {
        get
        {
          Result.CheckStatus();
          // Parsed with the invariant culture; text that is not a number throws FormatException.
          return int.Parse(Xml.GetElementsByTagName(v.mv(912345455))[0].InnerText, CultureInfo.InvariantCulture);
        }
      }
    }
    
    internal class IterNextMessage : NaMessage
    {
      public IterNextMessage(int recNum, string tag)
      {
		// build XML request
		XmlElement rootElement = Xml.CreateElement(v.mv(912345373));
		XmlElement recnumElement = Xml.CreateElement(v.mv(912345405));
		recnumElement.InnerText = recNum.ToString(CultureInfo.InvariantCulture);
		rootElement.AppendChild(recnumElement);
	    
		XmlElement tagElement = Xml.CreateElement(v.mv(912345974));
		tagElement.InnerText = tag.ToString();
		rootElement.AppendChild(tagElement);
	    
		Xml[v.mv(912344935)].AppendChild(rootElement);

      }
    }
    
    internal class IterNextResultMessage : ResultMessage
    {
      public ICollection<NaShareInfo> Shares
      {
        get
        {
          Result.CheckStatus();
          
          List<NaShareInfo> list = new List<NaShareInfo>();
          
          // Each matching info element becomes one entry; with no matches, an empty list is
          // returned.
          foreach (XmlNode infoNode in Xml.GetElementsByTagName(v.mv(912345379))) {
            NaShareInfo info = new NaShareInfo();
            info.MountPoint = infoNode[v.mv(912345561)].InnerText;
            info.ShareName = infoNode[v.mv(912345899)].InnerText;
            list.Add(info);
          }
          
          return list;
        }
      }
    }
  }
  
  public class NaShareInfo
  {
    private string mMountPoint;
    private string mShareName;
    
    public string MountPoint
    {
      get { return mMountPoint; }
      set { mMountPoint = value; }
    }

    public string ShareName
    {
      get { return mShareName; }
      set { mShareName = value; }
    }
  }

}
