// Does the plugin host's part: runs the plugin once on the JSON file of records named on the
// command line, over the in-memory stand-in for the host's database.
using System;
using System.Collections.Generic;
using System.IO;
using AutoMapper;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Core.Persistence;
using EVBERO.CommissionEngine.Plugins.DataManager.OrderHistoryEventStore;
using EVBERO.PluginHost.Common.DataContract;
using Microsoft.Extensions.Logging.Abstractions;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- FILE.json");
    return 1;
}

InMemoryUnitOfWork unitOfWork = new InMemoryUnitOfWork();
IMapper mapper = new MapperConfiguration(cfg => { }).CreateMapper();
Plugin plugin = new Plugin(unitOfWork, NullLogger<Plugin>.Instance, mapper) { PluginID = 1 };

DataBag<object> previousStep = new DataBag<object> { [Constant.Plugin_Process_Key_EventsData] = File.ReadAllText(args[0]) };
DataBag<object> adapterDataBag = new DataBag<object> { [Constant.Previous_Plugin_Input] = previousStep };
var result = await plugin.RunAsync(adapterDataBag);

foreach (KeyValuePair<string, object> entry in result.ResultBag.ContextData)
{
    Console.WriteLine($"{entry.Key}: {entry.Value}");
}
foreach (LogRow row in unitOfWork.LogRows)
{
    Console.WriteLine($"log: {row}");
}
return 0;
