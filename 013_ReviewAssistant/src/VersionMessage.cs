/*
 * Answers version queries with a WCF message that has no envelope version, so only its body is
 * written. The body is one element with a namespace attribute. Inside it sits JSON text holding
 * the brief and full product versions, written raw so the writer does not escape it.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.Xml;
using Devart.ReviewAssistant.Common;
using Resources = Devart.ReviewAssistant.Server.Resources;

public sealed class VersionMessage : System.ServiceModel.Channels.Message {
  private MessageHeaders mh;
  private MessageProperties mpr;

  public VersionMessage() {
    mh = new MessageHeaders(MessageVersion.None);
  }

  public override MessageHeaders Headers {
    get {
      // Headers and properties are refused after disposal. Properties are created only on first
      // access.
      if (this.IsDisposed) throw new ObjectDisposedException("BufferedMessage");
      return mh;
    }
  }

  public override MessageProperties Properties {
    get {
      if (this.IsDisposed) throw new ObjectDisposedException("BufferedMessage");
      if (mpr == null) {
        mpr = new MessageProperties();
      }
      return mpr;
    }
  }

  public override MessageVersion Version {
    // The version is read from the headers, so it is always MessageVersion.None.
    get { return mh.MessageVersion; }
  }

  protected override void OnBodyToString(XmlDictionaryWriter writer) {
    // The string form reuses the body writer, so it shows exactly the XML element and JSON that
    // are sent.
    this.OnWriteBodyContents(writer);
  }

  protected override void OnWriteBodyContents(XmlDictionaryWriter writer) {
    writer.WriteStartElement(Resources.ReviewAssistantVersion_ELEMENT);
    writer.WriteAttributeString(Resources.ReviewAssistantVersion_Namespace_ATTR, Resources.ReviewAssistantVersion_Namespace);
    var versions = new Dictionary<string, string> {
      { Resources.ReviewAssistantVersion_Brief_ATTR, InstallInfoHelper.ReviewAssistantBriefVersion },
      { Resources.ReviewAssistantVersion_Full_ATTR, InstallInfoHelper.ReviewAssistantVersion },
    };
    string json = TemplateRenderer.RenderTemplate(FormatKind.Json, versions);
    writer.WriteRaw(json);
    writer.WriteEndElement();
  }
}
