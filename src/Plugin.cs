/*
 * Takes a JSON list of commission master data passed on by the previous plugin, saves it through
 * the unit of work and hands the saved record IDs to the next step as a JSON array. RunAsync
 * reports its outcome through status entries in the result's context data: success after saving,
 * mark-as-complete when there is nothing to save, and failed with the exception message when
 * anything throws. The constructor-injected unit of work is shared by the save and the timing log.
 */
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Core.Domain;
using EVBERO.CommissionEngine.Core.Persistence.Interfaces;
using EVBERO.PluginHost.Common.DataContract;
using EVBERO.PluginHost.Common.DataContract.Adapter;
using EVBERO.PluginHost.Common.DataContract.Plugin;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVBERO.CommissionEngine.Plugins.DataManager.OrderHistoryEventStore
{
    public class Plugin : IBasePluginAsync
    {
       
        readonly IUnitOfWork unitOfWork;
        int _pluginID;
       
        public Plugin(IUnitOfWork unitOfWork, ILogger<Plugin> logger, AutoMapper.IMapper mapper
            )
        {
            this.unitOfWork = unitOfWork;            
            this._logger = logger;
        }


        public int PluginID
        {
            set
            {
                _pluginID = value;
            }
            get
            {
                return _pluginID;
            }
        }

        public ILogger _logger { get; }

     
        /// <summary>
        /// Only the normal path writes the timing log, because an exception skips straight to the
        /// catch block.
        /// </summary>
        public async Task<AdapterResult> RunAsync(DataBag<object> adapterDataBag)
        {
            AdapterResult result = new AdapterResult();
         

            try
            {
                DateTime ESStartDate = DateTime.Now;
                // The previous plugin's output is indexed dynamically to get a JSON string. A
                // missing key or malformed JSON throws and ends up as a failed status, while the
                // JSON text null gives a null list.
                List<MasterDatum>? lstCommissionData = JsonConvert.DeserializeObject<List<MasterDatum>>(((dynamic)adapterDataBag[Constant.Previous_Plugin_Input])[Constant.Plugin_Process_Key_EventsData]);
                if (lstCommissionData != null && lstCommissionData.Count > 0)
                {


                    await unitOfWork.MasterData.AddRangeAsync(lstCommissionData);
                    // The added entities are only persisted once CompleteAsync commits them, so
                    // the IDs are read after this call.
                    await unitOfWork.CompleteAsync();

                    // IDs of zero or less are left out of the list passed on.
                    List<long> commissionDataIDs = lstCommissionData.Where(x => x.ID > 0)
                                    .Select(x => x.ID).ToList();
                    string jsonString = JsonConvert.SerializeObject(commissionDataIDs);
                    result.ResultBag.ContextData.Add(Constant.Plugin_Process_Key_CommissionDataStore, jsonString);

                    result.ResultBag.ContextData.Add(Constant.Plugin_Process_Status, Constant.Plugin_Process_Status_Success);

                }
                else
                {
                    result.ResultBag.ContextData.Add(Constant.Plugin_Process_Status, Constant.Plugin_Process_Status_MarkAsComplete);
                    result.ResultBag.ContextData.Add(Constant.Plugin_Process_Status_Faild_Reason, "Empty Commission and Event Data");
                }

                TimeSpan ESElapsed = DateTime.Now - ESStartDate;
                // S is whole seconds and MS only the millisecond part, so 2.345 seconds logs S:2
                // MS: 345.
                await unitOfWork.Logs.LogToDb(unitOfWork.Logs.SourceName ?? "", LogType.Info, $"Log Time Performance ESEndDate S:{(int)ESElapsed.TotalSeconds} MS: {ESElapsed.Milliseconds}"
                  , "");
            }
            catch (Exception exp)
            {

                // Assigning by key instead of Add lets this replace a status the try block may
                // already have added.
                result.ResultBag.ContextData[Constant.Plugin_Process_Status] = Constant.Plugin_Process_Status_Faild;
                result.ResultBag.ContextData[Constant.Plugin_Process_Status_Faild_Reason] = exp.Message;
            }


            return result;
        }


    }
}
