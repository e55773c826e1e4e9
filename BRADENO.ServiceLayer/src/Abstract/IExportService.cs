using System;
using BRADENO.BusinessObjects;

namespace BRADENO.ServiceLayer.Abstract
{
    /// <summary>
    /// Export methods return a string produced from the given series or level and the target
    /// directory.
    /// </summary>
    public interface IExportService
    {
        /// <summary>
        /// Export data series of a depth level as text.
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="exportDirectory"></param>
        /// <returns></returns>
        string ExportTxt(MSeries ms, string exportDirectory);

        /// <summary>
        /// Export data series of a depth level as xml.
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="exportDirectory"></param>
        /// <returns></returns>
        string ExportXml(MSeries ms, string exportDirectory);

        /// <summary>
        /// Export data stored in depth level as xml.
        /// </summary>
        /// <param name="ml"></param>
        /// <param name="exportDirectory"></param>
        /// <param name="includeMSeries"></param>
        /// <returns></returns>
        string ExportXml(MLevel ml, string exportDirectory, bool includeMSeries = true);

        /// <summary>
        /// Gets directory to export current project.
        /// </summary>
        /// <param name="companyGlobalId"></param>
        /// <param name="projectGuid"></param>
        /// <returns></returns>
        string GetExportDir(Guid companyGlobalId, Guid projectGuid);

        /// <summary>
        /// Gets directory to export current project and measurement point
        /// </summary>
        /// <param name="companyGlobalId"></param>
        /// <param name="projectGuid"></param>
        /// <param name="mLevelGuid"></param>
        /// <returns></returns>
        string GetExportDir(Guid companyGlobalId, Guid projectGuid, Guid mLevelGuid);
        
    }
}
