/*
 * Declares the contract for reading, saving and removing MLevel objects, each addressed by a
 * company, project and level Guid. Single-level reads take an optional dataPath that defaults to
 * null, while the listing overloads take a fullyLoadItems flag instead. Saves return a Result, and
 * two members write an MLevel's start and end to a shared RiXmlTextWriter.
 */
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.DataService.Concrete;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.DataService.Abstract
{
    public interface IMLevelDataService
    {
        string GetXmlFilename(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, string dataPath = null);

        Task<MLevel> GetAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, string dataPath = null);

        MLevel Get(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, string dataPath = null);

        /// <summary>
        /// Two Guids plus a bool select this listing overload over the single-level Get above.
        /// </summary>
        IEnumerable<MLevel> Get(Guid companyGlobalId, Guid projectGlobalId, bool fullyLoadItems);

        Task<IEnumerable<MLevel>> GetAsync(Guid companyGlobalId, Guid projectGlobalId, bool fullyLoadItems);

        Task<Result> SaveAsync(MLevel mlevel, bool skipSyncUpdate = false, bool skipNotificationOnSave = false, string dataPath = null);

        Result Save(MLevel mlevel, bool skipSyncUpdate = false, bool skipNotificationOnSave = false, string dataPath = null);

        /// <summary>
        /// Returns a bool, while the matching XmlSaveEndMLevel returns nothing.
        /// </summary>
        bool XmlSaveStartMLevel(RiXmlTextWriter xtw, MLevel ml);

        void RemoveAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId);

        void RemoveFinallyAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId);

        void XmlSaveEndMLevel(RiXmlTextWriter xtw, MLevel ml);
    }
}
