// Stand-in for the host's database: an in-memory unit of work. Added records wait until
// CompleteAsync, which gives each a new positive ID; LogToDb keeps its rows in LogRows.
using System.Collections.Generic;
using System.Threading.Tasks;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Core.Domain;
using EVBERO.CommissionEngine.Core.Persistence.Interfaces;

namespace EVBERO.CommissionEngine.Core.Persistence
{
    public record LogRow(string Source, LogType LogType, string Message, string Details);

    public class InMemoryUnitOfWork : IUnitOfWork, IMasterDataRepository, ILogRepository
    {
        readonly List<MasterDatum> pending = new List<MasterDatum>();
        long lastID;

        public IMasterDataRepository MasterData => this;

        public ILogRepository Logs => this;

        public string? SourceName { get; set; }

        public List<LogRow> LogRows { get; } = new List<LogRow>();

        public Task AddRangeAsync(IEnumerable<MasterDatum> entities)
        {
            pending.AddRange(entities);
            return Task.CompletedTask;
        }

        public Task<int> CompleteAsync()
        {
            foreach (MasterDatum datum in pending)
            {
                datum.ID = ++lastID;
            }
            int saved = pending.Count;
            pending.Clear();
            return Task.FromResult(saved);
        }

        public Task LogToDb(string source, LogType logType, string message, string details)
        {
            LogRows.Add(new LogRow(source, logType, message, details));
            return Task.CompletedTask;
        }
    }
}
