/*
 * Resolves the TCP host of each server connection to IPv4 addresses with a hand-built DNS A query
 * over UDP, off the main thread, and emits them once as a list of server entries. SelectIps calls
 * ResolveDomainSync per connection, which sends the packet from BuildQuery and reads the reply
 * with ParseResponse and SkipName. Duplicate IPs are dropped, and a connection that fails is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace SolreTec.Common.Internal.Client {
    public class IpResolveGetter {
        public IObservable<List<ServerAddressData>> SelectIps(List<org.ElvoMex.Core.ServerDataConnection> connections, List<ServerAddressData> list) {
            return Observable.Create<List<ServerAddressData>>(observer => {
                System.Threading.Tasks.Task.Run(() => {
                    try {
                        // Works on a copy, so the passed list is not changed and its entries come
                        // first.
                        List<ServerAddressData> result = new List<ServerAddressData>(list);
                        foreach (var con in connections) {
                            try {
                                List<System.Net.IPAddress> ips = ResolveDomainSync(
                                    con.AddressTcp,
                                    org.ElvoMex.Core.Cfg.DnsServer
                                );

                                // With no DNS answer, the host is taken as a literal IP; if it is
                                // a name, Parse throws and the catch below skips this connection.
                                if (ips.Count == 0) {
                                    ips.Add(System.Net.IPAddress.Parse(con.AddressTcp));
                                }

                                foreach (var ip in ips) {
                                    var ipString = ip.ToString();
                                    // An IP already in the result is not added again, so the first
                                    // connection that yields it keeps it.
                                    if (result.All(d => d.Ip != ipString)) {
                                        result.Add(new ServerAddressData() { Address = con.AddressTcp, Ip = ipString, Port = con.PortTcp });
                                    }
                                }
                            }
                            catch (Exception) {
                            }
                        }

                        observer.OnNext(result);
                        observer.OnCompleted();
                    }
                    catch (Exception ex) {
                        observer.OnError(ex);
                    }
                });

                return Disposable.Empty;
            }).ObserveOn(Scheduler.ThreadPool).SubscribeOn(Scheduler.ThreadPool);
        }
        
        /// <summary>
        /// Sends one A-record query over UDP. The receive timeout makes Receive throw, not hang,
        /// when no reply comes; a failed query gives no addresses.
        /// </summary>
        private List<System.Net.IPAddress> ResolveDomainSync(string domain, string dnsServer, int port = 53, int timeoutMs = 1500) {
            var udp = new UdpClient();
            udp.Client.ReceiveTimeout = timeoutMs;
            udp.Client.SendTimeout = timeoutMs;

            try {
                udp.Connect(dnsServer, port);
                var query = BuildQuery(domain);
                udp.Send(query, query.Length);

                var remoteEP = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                byte[] response = udp.Receive(ref remoteEP);

                // Rejects replies shorter than the 12-byte header, replies whose ID bytes differ
                // from the query's, and replies whose QR bit (0x80 of byte 2) is not set, which
                // marks them as not being a response.
                if (response == null || response.Length < 12 ||
                    response[0] != query[0] || response[1] != query[1] ||
                    (response[2] & 0x80) == 0) {
                    return new List<System.Net.IPAddress>();
                }

                return ParseResponse(response).ToList();
            }
            catch (SocketException) {
                // Only socket errors, including the receive timeout, become an empty list; other
                // exceptions reach the caller's per-connection catch.
                return new List<System.Net.IPAddress>();
            }
            finally {
                udp.Close();
            }
        }

        private byte[] BuildQuery(string domain) {
            // The random 16-bit ID lets the reply be matched to this query.
            var idBytes = new byte[2];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create()) {
                rng.GetBytes(idBytes);
            }
            var id = (ushort)((idBytes[0] << 8) | idBytes[1]);
            List<byte> query = new List<byte> {
                (byte)(id >> 8), (byte)(id & 0xFF),
                1, 0, // flags
                0, 1, // QDCOUNT
                0, 0, // ANCOUNT
                0, 0, // NSCOUNT
                0, 0  // ARCOUNT
            };

            // Each label is written length-first, e.g. "ab.c" becomes 2 'a' 'b' 1 'c', and then
            // the zero byte below ends the name.
            foreach (var part in domain.Split('.')) {
                query.Add((byte)part.Length);
                query.AddRange(Encoding.ASCII.GetBytes(part));
            }

            query.Add(0);       // конец строки
            query.AddRange(new byte[] { 0, 1, 0, 1 }); // QTYPE = A, QCLASS = IN

            return query.ToArray();
        }

        private IEnumerable<System.Net.IPAddress> ParseResponse(byte[] response) {
            List<System.Net.IPAddress> ips = new List<System.Net.IPAddress>();

            if (response == null || response.Length < 12) {
                return ips;
            }

            ushort qdCount = (ushort)((response[4] << 8) | response[5]);
            ushort anCount = (ushort)((response[6] << 8) | response[7]);

            int offset = 12;
            // Each question is its name plus 4 bytes of type and class; a cut-off question ends
            // parsing with no addresses.
            for (int i = 0; i < qdCount; i++) {
                offset = SkipName(response, offset);
                if (offset < 0 || offset + 4 > response.Length) {
                    return ips;
                }
                offset += 4;
            }

            for (int i = 0; i < anCount; i++) {
                offset = SkipName(response, offset);
                if (offset < 0 || offset + 10 > response.Length) {
                    break;
                }
                // After the name come type (2 bytes), class (2), TTL (4) and data length (2), so
                // the type is at the offset and the length at offset + 8. A record cut short ends
                // the loop with the addresses found so far.
                ushort type = (ushort)((response[offset] << 8) | response[offset + 1]);
                ushort dataLength = (ushort)((response[offset + 8] << 8) | response[offset + 9]);
                offset += 10;

                if (offset + dataLength > response.Length) {
                    break;
                }

                // Only type 1 (A) records with 4 data bytes become addresses; other records are
                // stepped over by their length.
                if (type == 1 && dataLength == 4) {
                    byte[] ipBytes = new byte[dataLength];
                    Array.Copy(response, offset, ipBytes, 0, dataLength);
                    ips.Add(new System.Net.IPAddress(ipBytes));
                }

                offset += dataLength;
            }

            return ips;
        }

        /// <summary>
        /// Returns the index just past a name, or -1 if the name runs off the buffer. Labels are
        /// skipped by their length byte until a zero byte (one byte more) or a compression pointer,
        /// whose top two bits are set and which takes two bytes and ends the name. Example: bytes 3
        /// 'w' 'w' 'w' 0 at 12 give 17; a pointer at 12 gives 14.
        /// </summary>
        private int SkipName(byte[] response, int index) {
            while (index >= 0 && index < response.Length && (response[index] & 0xC0) != 0xC0 && response[index] != 0)
                index += (response[index] + 1);
            if (index < 0 || index >= response.Length)
                return -1;
            if ((response[index] & 0xC0) == 0xC0)
                return index + 2 <= response.Length ? index + 2 : -1;
            return index + 1;
        }
        
        
        
    }
}
