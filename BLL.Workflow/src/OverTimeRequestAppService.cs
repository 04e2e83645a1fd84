/*
 * Builds a paged grid of overtime requests from search criteria, then fills text fields on the
 * rows of that page. The search object is prepared first and passed to OverTimeRequestLogic.
 * ToGridResultAsync pages the query, and only the rows it returns get their text fields set.
 */
using AutoMapper;
using BLL.Workflow._IAppServices;
using BLL.Workflow._IAppServices.AdministrativeRequests;
using BLL.Workflow.ApplicationLogics.AdministrativeRequests;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests.Dto;
using SharedKernel.Global;
using DALTATO.ExtensionMethods.Paging;
using System;
using System.ComponentModel.Design;
using System.Threading.Tasks;

namespace BLL.Workflow.AppServices.AdministrativeRequests
{
    public partial class OverTimeRequestAppService : WFCommonRequestFunctions, IOverTimeRequestAppService, ILogData, ISendMailData
    {
        #region Public Methods
        public async Task<PagingResult<OverTimeRequestGridDto>> GetOverTimeRequestGrid(RequestSearchDto search)
        {
            // Runs before the query is built, so the logic receives the filled action state ids;
            // it changes the caller's search object in place.
            search.FillRequestActionStateIds();
            var result = await OverTimeRequestLogic.GetOverTimeRequestGrid(search).ToGridResultAsync();

            foreach (var item in result.Result)
            {
                // A row with a null serial number keeps EmployeeSerialNumberSTR unset.
                if (item.EmployeeSerialNumber.HasValue)
                    item.EmployeeSerialNumberSTR = GlobalFunctions.GetEnNumberConvertedToReg(item.EmployeeSerialNumber.Value);

                // EmployeeTypeSTR is set only when a type is present; the value is cast to int for
                // the lookup.
                if (item.EmployeeType.HasValue)
                    item.EmployeeTypeSTR = GlobalFunctions.ReturnDescriptionByEnumValue(typeof(Enums.EmployeeType), (int)item.EmployeeType);
            }
            return result;
        }
        #endregion Public Methods
    }
}
