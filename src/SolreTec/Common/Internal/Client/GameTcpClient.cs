/*
 * Adapts the generic requester to PClientRequest and PClientResponse by reading and writing the
 * transaction id as the Trx field of each request and response, both in the request collection and
 * in the GetTrx and SetTrx overrides.
 */
using Google.Protobuf;
using org.ElvoMex.Tools.Internal;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.Common.Internal.Client
{
  public class GameTcpClient : AxTcpClientRequester<PClientRequest, PClientResponse>
  {
    private ByteString _token;

    protected override AxTcpClientRequestCollection<PClientRequest, PClientResponse> CreateRequestCollection() =>
      new()
      {
        trxRequest = req => req.Trx,
        trxResponse = resp => resp.Trx
      };

    protected override ByteString GetTrx(PClientResponse response) => response.Trx;

    protected override ByteString GetTrx(PClientRequest request) => request.Trx;

    protected override void SetTrx(PClientRequest request, ByteString trx) => request.Trx = trx;
  }
}
