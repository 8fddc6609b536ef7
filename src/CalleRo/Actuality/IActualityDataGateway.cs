/*
 * Contract for asynchronously fetching the full list of news items as ActualityData.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalleRo.Actuality
{
    public interface IActualityDataGateway
    {
        Task<List<ActualityData>> GetActualityDataListAsync();

    }
}
