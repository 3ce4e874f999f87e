/*
 * Tests run the plugin end to end through RunAsync. Each feeds a JSON array of records under the
 * events-data key, nested in the bag passed as the previous step's input, then checks the status,
 * reason and ID keys written into the result's context data. InMemoryUnitOfWork stands in for
 * storage. FailingUnitOfWork wraps one and throws from commit or from logging, so the tests can
 * reach the failure paths.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Core.Persistence;
using EVBERO.CommissionEngine.Core.Persistence.Interfaces;
using EVBERO.CommissionEngine.Plugins.DataManager.OrderHistoryEventStore;
using EVBERO.PluginHost.Common.DataContract;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

public class PluginTests
{
    /// <summary>
    /// Builds a plugin over the given unit of work with an empty AutoMapper configuration and a
    /// null logger. It wraps the JSON in the two-level bag that RunAsync reads (the records under
    /// EventsData, inside the bag stored as PreviousPluginInput) and returns only the result's
    /// context data.
    /// </summary>
    static async Task<Dictionary<string, object>> Run(IUnitOfWork unitOfWork, string eventsJson)
    {
        IMapper mapper = new MapperConfiguration(cfg => { }).CreateMapper();
        Plugin plugin = new Plugin(unitOfWork, NullLogger<Plugin>.Instance, mapper) { PluginID = 7 };
        DataBag<object> previousStep = new DataBag<object> { [Constant.Plugin_Process_Key_EventsData] = eventsJson };
        var result = await plugin.RunAsync(new DataBag<object> { [Constant.Previous_Plugin_Input] = previousStep });
        return result.ResultBag.ContextData;
    }

    [Fact]
    public async Task StoresRecordsAndReportsTheirNewIDs()
    {
        InMemoryUnitOfWork unitOfWork = new InMemoryUnitOfWork();

        // Two records with ID 0 are committed by a fresh InMemoryUnitOfWork, which numbers pending
        // records from lastID, so they get 1 and 2; the plugin is expected to report them as the
        // JSON text "[1,2]" and to write exactly one log row.
        var bag = await Run(unitOfWork, "[{\"ID\":0},{\"ID\":0}]");

        Assert.Equal("[1,2]", bag[Constant.Plugin_Process_Key_CommissionDataStore]);
        Assert.Equal(Constant.Plugin_Process_Status_Success, bag[Constant.Plugin_Process_Status]);
        Assert.Single(unitOfWork.LogRows);
    }

    [Fact]
    public async Task EmptyInputIsMarkedAsCompleteWithAReason()
    {
        // An empty array is not treated as an error: the status is MarkAsComplete rather than
        // Faild, with a fixed reason text, and no ID list is written.
        var bag = await Run(new InMemoryUnitOfWork(), "[]");

        Assert.Equal(Constant.Plugin_Process_Status_MarkAsComplete, bag[Constant.Plugin_Process_Status]);
        Assert.Equal("Empty Commission and Event Data", bag[Constant.Plugin_Process_Status_Faild_Reason]);
        Assert.False(bag.ContainsKey(Constant.Plugin_Process_Key_CommissionDataStore));
    }

    [Fact]
    public async Task MalformedJsonFailsWithTheParsersMessage()
    {
        // Non-JSON input fails with the parser's own message as the reason; only its opening words
        // are compared, so the rest of the message may vary.
        var bag = await Run(new InMemoryUnitOfWork(), "not json");

        Assert.Equal(Constant.Plugin_Process_Status_Faild, bag[Constant.Plugin_Process_Status]);
        Assert.StartsWith("Unexpected character", (string)bag[Constant.Plugin_Process_Status_Faild_Reason]);
    }

    [Fact]
    public async Task ACommitThatThrowsFailsWithoutIDs()
    {
        // With failCommit left at its default of true, CompleteAsync throws, so the run must
        // report Faild with that exception's message and no IDs.
        var bag = await Run(new FailingUnitOfWork(), "[{\"ID\":0}]");

        Assert.Equal(Constant.Plugin_Process_Status_Faild, bag[Constant.Plugin_Process_Status]);
        Assert.Equal("commit failed", bag[Constant.Plugin_Process_Status_Faild_Reason]);
        Assert.False(bag.ContainsKey(Constant.Plugin_Process_Key_CommissionDataStore));
    }

    [Fact]
    public async Task ALogThatThrowsAfterSavingFailsInsteadOfThrowing()
    {
        // Here the commit succeeds but LogToDb throws afterwards; RunAsync is expected to return a
        // Faild status carrying the log exception's message rather than let the exception escape.
        var bag = await Run(new FailingUnitOfWork(failCommit: false), "[{\"ID\":0}]");

        Assert.Equal(Constant.Plugin_Process_Status_Faild, bag[Constant.Plugin_Process_Status]);
        Assert.Equal("log failed", bag[Constant.Plugin_Process_Status_Faild_Reason]);
    }

    /// <summary>
    /// Stores records in an inner InMemoryUnitOfWork but serves as its own log repository, so it
    /// can throw from the commit, from logging, or both.
    /// </summary>
    class FailingUnitOfWork : IUnitOfWork, ILogRepository
    {
        readonly InMemoryUnitOfWork store = new InMemoryUnitOfWork();
        readonly bool failCommit;

        public FailingUnitOfWork(bool failCommit = true)
        {
            this.failCommit = failCommit;
        }

        public IMasterDataRepository MasterData => store;

        public ILogRepository Logs => this;

        /// <summary>
        /// Always null here, whereas InMemoryUnitOfWork lets it be set.
        /// </summary>
        public string? SourceName => null;

        /// <summary>
        /// The throw expression throws as soon as the method is called, rather than returning a
        /// faulted task.
        /// </summary>
        public Task<int> CompleteAsync() => failCommit ? throw new InvalidOperationException("commit failed") : store.CompleteAsync();

        /// <summary>
        /// Throws on every call whatever failCommit is, so any run that reaches logging fails
        /// there.
        /// </summary>
        public Task LogToDb(string source, LogType logType, string message, string details) => throw new InvalidOperationException("log failed");
    }
}
