/*
 * Declares the contract for MSeries objects, addressed one level below MLevel by company, project,
 * level and series Guids. A series has both an XML and a CSV file name, can be built from an
 * XmlElement, and is written to an RiXmlTextWriter. Reads, saves and removals follow the MLevel
 * contract, with an optional dataPath and the same save flags.
 */
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.DataService.Concrete;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace BRADENO.ServiceLayer.DataService.Abstract
{
    public interface IMSeriesDataService
    {
        string GetXmlFilename(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId, string dataPath = null);
        string GetCsvFilename(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId, string dataPath = null);
        /// <summary>
        /// saveXml is passed by ref, so the implementation can change the caller's flag while
        /// loading.
        /// </summary>
        MSeries XmlLoad(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId, XmlElement xmlElem1, ref bool saveXml);
        MSeries Get(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId, string dataPath = null);
        Task<MSeries> GetAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId, string dataPath = null);
        /// <summary>
        /// fullyLoadItems defaults to false here, whereas the async listing overload requires it
        /// explicitly.
        /// </summary>
        IEnumerable<MSeries> Get(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, bool fullyLoadItems = false);
        Task<IEnumerable<MSeries>> GetAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, bool fullyLoadItems);
        void XmlSave(RiXmlTextWriter xtw, MSeries mSeries);
        void RemoveAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId);
        void RemoveFinallyAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId);
        Result Save(MSeries mSeries, bool skipSyncUpdate = false, bool skipNotificationOnSave = false, string dataPath = null);
        Task<Result> SaveAsync(MSeries mSeries, bool skipSyncUpdate = false, bool skipNotificationOnSave = false, string dataPath = null);
    }
}
