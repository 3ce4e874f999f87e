// Stand-in for the commission engine's contract types, which are not part of this project: only
// the members that the plugin uses.
using System.Collections.Generic;
using System.Threading.Tasks;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Core.Domain;

namespace EVBERO.CommissionEngine.Common.DataContract
{
    public static class Constant
    {
        public const string Previous_Plugin_Input = "PreviousPluginInput";
        public const string Plugin_Process_Key_EventsData = "EventsData";
        public const string Plugin_Process_Key_CommissionDataStore = "CommissionDataStore";
        public const string Plugin_Process_Status = "Status";
        public const string Plugin_Process_Status_Success = "Success";
        public const string Plugin_Process_Status_MarkAsComplete = "MarkAsComplete";
        public const string Plugin_Process_Status_Faild = "Faild";
        public const string Plugin_Process_Status_Faild_Reason = "FaildReason";
    }

    public enum LogType
    {
        Info
    }
}

namespace EVBERO.CommissionEngine.Core.Domain
{
    /// <summary>
    /// An order history event record.
    /// </summary>
    public class MasterDatum
    {
        public long ID { get; set; }
    }
}

namespace EVBERO.CommissionEngine.Core.Persistence.Interfaces
{
    public interface IUnitOfWork
    {
        IMasterDataRepository MasterData { get; }

        ILogRepository Logs { get; }

        Task<int> CompleteAsync();
    }

    public interface IMasterDataRepository
    {
        Task AddRangeAsync(IEnumerable<MasterDatum> entities);
    }

    public interface ILogRepository
    {
        string? SourceName { get; }

        Task LogToDb(string source, LogType logType, string message, string details);
    }
}
