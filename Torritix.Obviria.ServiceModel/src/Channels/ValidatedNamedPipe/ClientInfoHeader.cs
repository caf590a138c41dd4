/*
 * A message header carrying the client's Windows user SID as a string, taken from the ClientInfo
 * identity on first use and cached once it is non-null. The value is null when the identity has no
 * user SID.
 */
using System.ServiceModel.Channels;
using System.Xml;

namespace Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;

internal sealed class ClientInfoHeader : MessageHeader
{
    private readonly ClientInfo _ClientInfo;

    private string? _SecurityIdentifier;

    public override string Name => "SecurityID";

    public override string Namespace => "http://global.schema.org/validatednamedpipechannel";

    public string? SecurityIdentifier => _SecurityIdentifier ??= _ClientInfo.Identity.User?.ToString();

    public ClientInfoHeader(ClientInfo clientInfo)
    {
        _ClientInfo = clientInfo;
    }

    protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
    {
        writer.WriteValue(SecurityIdentifier);
    }
}
