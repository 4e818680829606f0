/*
 * Records the machine's network adapters in a file under Cfg.PathInfoFolder and compares them with
 * the adapters found on a later launch. Init lists the current adapters, then loads the saved list
 * or, if no file exists yet, writes the current one. CheckAdapters reports whether any current MAC
 * matches a saved one, and Save overwrites the file with the current list. Adapters whose name or
 * description contains an exclude word, or whose physical address is empty, are ignored
 * throughout. GetMacAddresses returns the current adapters' raw MAC bytes.
 */
using Google.Protobuf;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Internal;
using org.ElvoMex.Core.Utils;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SolreTec.Common.Internal.Client
{
  public class MacAddressChecker
  {
    /// <summary>
    /// Both spellings are listed because string.Contains compares case-sensitively; a form such as
    /// "VIRTUAL" would not be excluded.
    /// </summary>
    private readonly List<string> _excludeKeys = new()
    {
      "virtual",
      "Virtual",
      "Wireless", 
      "wireless"
    };
    private const string MacFileName = "mac.device_id";
    
    private List<NetworkAdapter> _adaptersLoaded = new();
    private List<NetworkAdapter> _adaptersCurrent = new();
    private string _macPath;

    public void Init()
    {
      if (string.IsNullOrEmpty(_macPath))
        _macPath = DataSaver.CombineEndPoint(Cfg.PathInfoFolder, MacFileName);
      Log.Info("Load MAC collection from " + _macPath);
      _adaptersCurrent = GetAdapters();
      if (DataSaver.IsExists(_macPath))
      {
        // A null load becomes an empty list, which makes CheckAdapters return true.
        _adaptersLoaded = DataSaver.Load<List<NetworkAdapter>>(_macPath) ?? new List<NetworkAdapter>();
      }
      else
      {
        // On first run the current list is written and _adaptersLoaded stays empty, so the check
        // passes.
        Save();
      }
      Log.Info("adapters load =\n" + string.Join("\n", _adaptersLoaded) + "\ncurrent =\n" + string.Join("\n", _adaptersCurrent));
    }

    public bool CheckAdapters()
    {
      // An empty list on either side leaves nothing to compare, so the check passes. With saved
      // {A, B}: current {B, C} passes, current {C} fails.
      if (_adaptersCurrent == null || _adaptersCurrent.Count == 0)
      {
        return true;
      }
      if (_adaptersLoaded == null || _adaptersLoaded.Count == 0)
      {
        return true;
      }
      // Matching uses the Mac hex string built in the NetworkAdapter constructor.
      return _adaptersCurrent.Any(current => _adaptersLoaded.Any(old => old.Mac == current.Mac));
    }

    public List<ByteString> GetMacAddresses()
      => _adaptersCurrent.Select(a => ByteString.CopyFrom(a.MacBytes)).ToList();

    [Serializable]
    public class NetworkAdapter
    {
      public string Id { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }
      public NetworkInterfaceType Type { get; set; }
      public OperationalStatus OperationalStatus { get; set; }
      public string Mac { get; set; }
      public byte[] MacBytes { get; set; }

      public NetworkAdapter()
      {
      }

      public NetworkAdapter(NetworkInterface adapter)
      {
        Id = adapter.Id;
        Name = adapter.Name;
        Description = adapter.Description;
        Type = adapter.NetworkInterfaceType;
        OperationalStatus = adapter.OperationalStatus;
        PhysicalAddress address = adapter.GetPhysicalAddress();
        MacBytes = address.GetAddressBytes();
        Mac = ByteString.CopyFrom(MacBytes).ToKeyString();
      }

      public override string ToString()
        => $"{nameof(Id)}: {Id}, {nameof(Name)}: {Name}, {nameof(Description)}: {Description}, {nameof(Type)}: {Type}, {nameof(Mac)}: {Mac}, Status={OperationalStatus}";
    }

    private List<NetworkAdapter> GetAdapters()
    {
      NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
      return FilterNetworkInterfaces(adapters)
        .Select(s => new NetworkAdapter(s))
        .ToList();
    }

    private List<NetworkInterface> FilterNetworkInterfaces(NetworkInterface[] adapters)
      => adapters
        .Where(a => !_excludeKeys.Any(ex => a.Description.Contains(ex) || a.Name.Contains(ex))
          && a.GetPhysicalAddress().GetAddressBytes().Length != 0)
        .ToList();

    public void Save()
    {
      // An empty adapter list never overwrites the saved file, so a launch with no adapters keeps
      // the earlier record.
      if (_adaptersCurrent.Count == 0)
        return;

      DataSaver.Save(_adaptersCurrent, _macPath);
      Log.Info("Saving network adapters:\n" + string.Join("\n", _adaptersCurrent));
    }
    
    public void PrintAllMacAddresses()
    {
      // Logs every adapter first and then the filtered ones, so the effect of the exclude words
      // can be compared.
      NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

      Debug.Log($"*** ALL adapters count = {adapters.Length}");
      adapters
        .Select(s => new NetworkAdapter(s))
        .ForEach(Debug.Log);
      
      List<NetworkInterface> filtered = FilterNetworkInterfaces(adapters);
      
      Debug.Log($"*** FILTERED adapters count = {filtered.Count}");
      filtered
        .Select(s => new NetworkAdapter(s))
        .ForEach(Debug.Log);
    }
  }
}
