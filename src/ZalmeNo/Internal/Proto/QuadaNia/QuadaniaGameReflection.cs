#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace ZalmeNo.Internal.Proto.QuadaNia {

  /// <summary>Holder for reflection information generated from quadania_game.proto</summary>
  public static class QuadaniaGameReflection {

    #region Descriptor
    /// <summary>File descriptor for quadania_game.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property is what triggers the static constructor, so other files' descriptors
      // that import this file obtain it through this getter.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only by the static constructor and never reassigned afterwards. Once type
    /// initialisation completes, every reader sees the same instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once, on first access to any static member of this class. Every generated message type
    /// in this file reaches its descriptor through here, so a failure in this constructor makes all
    /// of those types unusable for the rest of the process.
    /// </summary>
    static QuadaniaGameReflection() {
      // The Base64 text is the serialized FileDescriptorProto for quadania_game.proto. It is
      // split across concatenated literals only to keep lines short, so the pieces must be joined
      // without separators, and any edit to a single character corrupts the descriptor. Change the
      // .proto and regenerate instead.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChRjdWJlZ2FtZXNfZ2FtZS5wcm90bxIZY29tLlN0ZWxsYXJCZXRzLmN1YmVn",
            "YW1lcxoWY3ViZWdhbWVzX2NvbW1vbi5wcm90bxoVY3ViZWdhbWVzX2R1bW15",
            "LnByb3RvGhVjdWJlZ2FtZXNfcGlsb3QucHJvdG8aFGN1YmVnYW1lc19oaWxv",
            "LnByb3RvGhtjdWJlZ2FtZXNfZnJ1aXRfc2xvdHMucHJvdG8aFmN1YmVnYW1l",
            "c19kb3VibGUucHJvdG8aF2N1YmVnYW1lc19iYWxsb29uLnByb3RvGhRjdWJl",
            "Z2FtZXNfZnJvZy5wcm90bxoVY3ViZWdhbWVzX3Rvd2VyLnByb3RvGhtjdWJl",
            "Z2FtZXNfcGlsb3Rfc3BsaXQucHJvdG8aFmN1YmVnYW1lc19ldmVudHMucHJv",
            "dG8aI2N1YmVnYW1lc19pbnN0YW50X2ZydWl0X3Nsb3RzLnByb3RvGhZjdWJl",
            "Z2FtZXNfcGxpbmtvLnByb3RvGhljdWJlZ2FtZXNfYmxhY2tqYWNrLnByb3Rv",
            "GhhjdWJlZ2FtZXNfZm9vdGJhbGwucHJvdG8imQoKDlBDbGllbnRSZXF1ZXN0",
            "Eg0KBXRva2VuGAEgASgMEhEKCWRldmljZV9pZBgCIAEoBBIQCghwbGFjZV9p",
            "ZBgDIAEoDRIyCgZtb2R1bGUYBCABKA4yIi5jb20uU3RlbGxhckJldHMuY3Vi",
            "ZWdhbWVzLlBNb2R1bGUSCwoDdHJ4GAUgASgMEjoKCmNvbm5lY3Rpb24YCiAB",
            "KAsyJi5jb20uU3RlbGxhckJldHMuY3ViZWdhbWVzLlBDb25uZWN0aW9uEjsK",
            "BWR1bW15GBQgASgLMiwuY29tLlN0ZWxsYXJCZXRzLmN1YmVnYW1lcy5QRHVt",
            "bXlHYW1lUmVxdWVzdBI7CgVwaWxvdBgVIAEoCzIsLmNvbS5TdGVsbGFyQmV0",
            "cy5jdWJlZ2FtZXMuUFBpbG90R2FtZVJlcXVlc3QSOQoEaGlsbxgWIAEoCzIr",
            "LmNvbS5TdGVsbGFyQmV0cy5jdWJlZ2FtZXMuUEhpTG9HYW1lUmVxdWVzdBJF",
            "CgtmcnVpdF9zbG90cxgXIAEoCzIwLmNvbS5TdGVsbGFyQmV0cy5jdWJlZ2Ft",
            "ZXMuUEZydWl0U2xvdEdhbWVSZXF1ZXN0Ej0KBmRvdWJsZRgYIAEoCzItLmNv",
            "bS5TdGVsbGFyQmV0cy5jdWJlZ2FtZXMuUERvdWJsZUdhbWVSZXF1ZXN0Ej8K",
            "B2JhbGxvb24YGSABKAsyLi5jb20uU3RlbGxhckJldHMuY3ViZWdhbWVzLlBC",
            "YWxsb29uR2FtZVJlcXVlc3QSOQoEZnJvZxgaIAEoCzIrLmNvbS5TdGVsbGFy",
            "QmV0cy5jdWJlZ2FtZXMuUEZyb2dHYW1lUmVxdWVzdBI7CgV0b3dlchgbIAEo",
            "CzIsLmNvbS5TdGVsbGFyQmV0cy5jdWJlZ2FtZXMuUFRvd2VyR2FtZVJlcXVl",
            "c3QSRgoLc3BsaXRfcGlsb3QYHCABKAsyMS5jb20uU3RlbGxhckJldHMuY3Vi",
            "ZWdhbWVzLlBTcGxpdFBpbG90R2FtZVJlcXVlc3QSUwoSaW5zdGFudF9mcnVp",
            "dF9zbG90GB0gASgLMjcuY29tLlN0ZWxsYXJCZXRzLmN1YmVnYW1lcy5QSW5z",
            "dGFudEZydWl0U2xvdEdhbWVSZXF1ZXN0Ej0KBnBsaW5rbxgiIAEoCzItLmNv",
            "bS5TdGVsbGFyQmV0cy5jdWJlZ2FtZXMuUFBsaW5rb0dhbWVSZXF1ZXN0EkMK",
            "CWJsYWNramFjaxgjIAEoCzIwLmNvbS5TdGVsbGFyQmV0cy5jdWJlZ2FtZXMu",
            "UEJsYWNrSmFja0dhbWVSZXF1ZXN0EkEKCGZvb3RiYWxsGCQgASgLMi8uY29t",
            "LlN0ZWxsYXJCZXRzLmN1YmVnYW1lcy5QRm9vdGJhbGxHYW1lUmVxdWVzdBI/",
            "Cg1wbGF5ZXJzX2NvdW50GB4gASgLMiguY29tLlN0ZWxsYXJCZXRzLmN1YmVn",
            "YW1lcy5QUGxheWVyc0NvdW50Ei4KBGF1dGgYHyABKAsyIC5jb20uU3RlbGxh",
            "ckJldHMuY3ViZWdhbWVzLlBBdXRoEi4KBHBpbmcYICABKAsyIC5jb20uU3Rl",
            "bGxhckJldHMuY3ViZWdhbWVzLlBQaW5nEjIKA290cBghIAEoCzIlLmNvbS5T",
            "dGVsbGFyQmV0cy5jdWJlZ2FtZXMuUE1vYmlsZU9UUBIQCghyZWZlcnJlchgy",
            "IAEoAxIXCg90ZWNobmljYWxfd29ya3MYMyABKAgiyAoKD1BDbGllbnRSZXNw",
            "b25zZRINCgV0b2tlbhgBIAEoDBIRCglkZXZpY2VfaWQYAiABKAQSEAoIcGxh",
            "Y2VfaWQYAyABKA0SMgoGbW9kdWxlGAQgASgOMiIuY29tLlN0ZWxsYXJCZXRz",
            "LmN1YmVnYW1lcy5QTW9kdWxlEgsKA3RyeBgFIAEoDBIyCgZzdGF0dXMYBiAB",
            "KA4yIi5jb20uU3RlbGxhckJldHMuY3ViZWdhbWVzLlBTdGF0dXMSGgoSc3Rh",
            "dHVzX2Rlc2NyaXB0aW9uGAcgASgJEjoKCmNvbm5lY3Rpb24YCiABKAsyJi5j",
            "b20uU3RlbGxhckJldHMuY3ViZWdhbWVzLlBDb25uZWN0aW9uEjwKBWR1bW15",
            "GBQgASgLMi0uY29tLlN0ZWxsYXJCZXRzLmN1YmVnYW1lcy5QRHVtbXlHYW1l",
            "UmVzcG9uc2USPAoFcGlsb3QYFSABKAsyLS5jb20uU3RlbGxhckJldHMuY3Vi",
            "ZWdhbWVzLlBQaWxvdEdhbWVSZXNwb25zZRI6CgRoaWxvGBYgASgLMiwuY29t",
            "LlN0ZWxsYXJCZXRzLmN1YmVnYW1lcy5QSGlMb0dhbWVSZXNwb25zZRJGCgtm",
            "cnVpdF9zbG90cxgZIAEoCzIxLmNvbS5TdGVsbGFyQmV0cy5jdWJlZ2FtZXMu",
            "UEZydWl0U2xvdEdhbWVSZXNwb25zZRI+CgZkb3VibGUYGiABKAsyLi5jb20u",
            "U3RlbGxhckJldHMuY3ViZWdhbWVzLlBEb3VibGVHYW1lUmVzcG9uc2USQAoH",
            "YmFsbG9vbhgbIAEoCzIvLmNvbS5TdGVsbGFyQmV0cy5jdWJlZ2FtZXMuUEJh",
            "bGxvb25HYW1lUmVzcG9uc2USOgoEZnJvZxgcIAEoCzIsLmNvbS5TdGVsbGFy",
            "QmV0cy5jdWJlZ2FtZXMuUEZyb2dHYW1lUmVzcG9uc2USPAoFdG93ZXIYHSAB",
            "KAsyLS5jb20uU3RlbGxhckJldHMuY3ViZWdhbWVzLlBUb3dlckdhbWVSZXNw",
            "b25zZRJHCgtzcGxpdF9waWxvdBgeIAEoCzIyLmNvbS5TdGVsbGFyQmV0cy5j",
            "dWJlZ2FtZXMuUFNwbGl0UGlsb3RHYW1lUmVzcG9uc2USVAoSaW5zdGFudF9m",
            "cnVpdF9zbG90GB8gASgLMjguY29tLlN0ZWxsYXJCZXRzLmN1YmVnYW1lcy5Q",
            "SW5zdGFudEZydWl0U2xvdEdhbWVSZXNwb25zZRI+CgZwbGlua28YISABKAsy",
            "Li5jb20uU3RlbGxhckJldHMuY3ViZWdhbWVzLlBQbGlua29HYW1lUmVzcG9u",
            "c2USRAoJYmxhY2tqYWNrGCIgASgLMjEuY29tLlN0ZWxsYXJCZXRzLmN1YmVn",
            "YW1lcy5QQmxhY2tKYWNrR2FtZVJlc3BvbnNlEkIKCGZvb3RiYWxsGCQgASgL",
            "MjAuY29tLlN0ZWxsYXJCZXRzLmN1YmVnYW1lcy5QRm9vdGJhbGxHYW1lUmVz",
            "cG9uc2USNQoIYmFsYW5jZXMYFyADKAsyIy5jb20uU3RlbGxhckJldHMuY3Vi",
            "ZWdhbWVzLlBCYWxhbmNlEjIKBmRldmljZRgYIAEoCzIiLmNvbS5TdGVsbGFy",
            "QmV0cy5jdWJlZ2FtZXMuUERldmljZRIuCgRwaW5nGCAgASgLMiAuY29tLlN0",
            "ZWxsYXJCZXRzLmN1YmVnYW1lcy5QUGluZxI0CgVldmVudBgoIAEoCzIlLmNv",
            "bS5TdGVsbGFyQmV0cy5jdWJlZ2FtZXMuUEdhbWVFdmVudCKtAQoLUENvbm5l",
            "Y3Rpb24SNQoEdHlwZRgBIAEoDjInLmNvbS5TdGVsbGFyQmV0cy5jdWJlZ2Ft",
            "ZXMuUFJlcXVlc3RUeXBlEjMKB21vZHVsZXMYAiADKA4yIi5jb20uU3RlbGxh",
            "ckJldHMuY3ViZWdhbWVzLlBNb2R1bGUSMgoGcmVzdWx0GAMgASgOMiIuY29t",
            "LlN0ZWxsYXJCZXRzLmN1YmVnYW1lcy5QUmVzdWx0IhUKBVBQaW5nEgwKBHRp",
            "bWUYASABKAQqRgoHUFN0YXR1cxIRCg1QX1NUQVRVU19OT05FEAASDwoLUF9T",
            "VEFUVVNfT0sQARIXChNQX1NUQVRVU19BTllfRVJST1JTEAIqiQEKDFBSZXF1",
            "ZXN0VHlwZRIXChNQX1JFUVVFU1RfVFlQRV9OT05FEAASHAoYUF9SRVFVRVNU",
            "X1RZUEVfU1VCU0NSSUJFEAESHgoaUF9SRVFVRVNUX1RZUEVfVU5TVUJTQ1JJ",
            "QkUQAhIiCh5QX1JFUVVFU1RfVFlQRV9VTlNVQlNDUklCRV9BTEwQAypqCgdQ",
            "UmVzdWx0EhEKDVBfUkVTVUxUX05PTkUQABIUChBQX1JFU1VMVF9TVUNDRVNT",
            "EAESEwoPUF9SRVNVTFRfRkFJTEVEEAISIQodUF9SRVNVTFRfRFVQTElDQVRF",
            "X0NPTk5FQ1RJT04QA0JEChljb20uU3RlbGxhckJldHMuY3ViZWdhbWVzUAGq",
            "AiRTdGVsbGFyQmV0cy5JbnRlcm5hbC5Qcm90by5DdWJlR2FtZXNiBnByb3Rv",
            "Mw=="));
      // Builds the file descriptor from the serialized bytes plus its dependencies. The dependency
      // array must list each imported file's descriptor in the order the serialized file declares
      // its imports, and touching each dependency's Descriptor property runs that class's static
      // constructor first. A missing or misplaced entry makes FromGeneratedCode throw while this
      // class initialises, which then surfaces as a TypeInitializationException on first use.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaCommonReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaDummyReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaPilotReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaHiloReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaFruitSlotsReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaDoubleReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaBalloonReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaFrogReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaTowerReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaPilotSplitReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaEventsReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaInstantFruitSlotsReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaPlinkoReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaBlackjackReflection.Descriptor, global::ZalmeNo.Internal.Proto.QuadaNia.QuadaniaFootballReflection.Descriptor },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::ZalmeNo.Internal.Proto.QuadaNia.PStatus), typeof(global::ZalmeNo.Internal.Proto.QuadaNia.PRequestType), typeof(global::ZalmeNo.Internal.Proto.QuadaNia.PResult), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::ZalmeNo.Internal.Proto.QuadaNia.PClientRequest), global::ZalmeNo.Internal.Proto.QuadaNia.PClientRequest.Parser, new[]{ "Token", "DeviceId", "PlaceId", "Module", "Trx", "Connection", "Dummy", "Pilot", "Hilo", "FruitSlots", "Double", "Balloon", "Frog", "Tower", "SplitPilot", "InstantFruitSlot", "Plinko", "Blackjack", "Football", "PlayersCount", "Auth", "Ping", "Otp", "Referrer", "TechnicalWorks" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ZalmeNo.Internal.Proto.QuadaNia.PClientResponse), global::ZalmeNo.Internal.Proto.QuadaNia.PClientResponse.Parser, new[]{ "Token", "DeviceId", "PlaceId", "Module", "Trx", "Status", "StatusDescription", "Connection", "Dummy", "Pilot", "Hilo", "FruitSlots", "Double", "Balloon", "Frog", "Tower", "SplitPilot", "InstantFruitSlot", "Plinko", "Blackjack", "Football", "Balances", "Device", "Ping", "Event" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ZalmeNo.Internal.Proto.QuadaNia.PConnection), global::ZalmeNo.Internal.Proto.QuadaNia.PConnection.Parser, new[]{ "Type", "Modules", "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ZalmeNo.Internal.Proto.QuadaNia.PPing), global::ZalmeNo.Internal.Proto.QuadaNia.PPing.Parser, new[]{ "Time" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
