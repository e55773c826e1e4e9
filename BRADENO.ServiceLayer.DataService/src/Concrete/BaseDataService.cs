/*
 * Shared helpers for data services: a GUID guard that logs and throws, and a matching pair of
 * routines that write and read an object's sync metadata as a <Sync> XML element through the RiXml
 * writer and reader wrappers. Derived services assign the configuration and messenger fields
 * themselves.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.ServiceLayer.DataService.Abstract;
using DALTEDOR.Sync.Abstract;
using System.Xml;

namespace BRADENO.ServiceLayer.DataService.Concrete
{
    public abstract class BaseDataService
    {
        /// <summary>
        /// Named after the base class, so every derived service logs under the same logger name.
        /// </summary>
        protected readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(BaseDataService));

        #region -------------------------------------- Properties ---

        /// <summary>
        /// Left unset here; derived constructors assign both, as CompanyDataService does.
        /// </summary>
        protected IConfigurationDataService _configurationDataService;
        protected IMessenger _messenger;

        #endregion ----------------------------------- Properties ---

        protected void CheckGuidAndThrowException(string propertyName, Guid guid)
        {
            var errorMessage = String.Empty;
            // empty GUID
            if (guid == Guid.Empty)
            {
                errorMessage = $"{propertyName} is empty: {guid}";
                _logger.Error(errorMessage);
                // Only Guid.Empty is rejected; any other value passes, even one that no stored
                // file uses.
                throw new ArgumentOutOfRangeException(errorMessage);
            }
        }

        protected void XmlSaveSyncInfo(RiXmlTextWriter xtw, ISyncable syncObject)
        {
            xtw.WriteStartElement("Sync");
            xtw.WriteElementSchemaGuid("CreateReplica", syncObject.CreateReplica);
            xtw.WriteElementSchemaInt64("CreateTicks", syncObject.CreateTicks);
            xtw.WriteElementSchemaBoolean("Deleted", syncObject.Deleted);
            // A null DeletionDate is written as DateTime.MinValue, because this element is always
            // written.
            xtw.WriteElementSchemaDateTime("DeletionDate", syncObject.DeletionDate ?? DateTime.MinValue);
            xtw.WriteElementSchemaGuid("DeleteReplica", syncObject.DeleteReplica);
            xtw.WriteElementSchemaGuid("GlobalId", syncObject.GlobalId);
            xtw.WriteElementSchemaGuid("UpdateReplica", syncObject.UpdateReplica);
            xtw.WriteElementSchemaInt64("UpdateTicks", syncObject.UpdateTicks);
            xtw.WriteEndElement();
        }

        protected void XmlLoadSyncInfo(RiXmlReader xr, XmlElement xmlElement, ISyncable syncObject)
        {
            // Reassigns the parameter to the child <Sync>; when that child is absent the object
            // keeps its current sync values untouched.
            xmlElement = xmlElement["Sync"];
            if (xmlElement == null)
            {
                return;
            }

            // Points the reader at <Sync> so the named reads below resolve inside it.
            xr.SetXmlElement(xmlElement);

            syncObject.CreateReplica = xr.ReadSchemaGuid("CreateReplica", true);
            syncObject.CreateTicks = xr.ReadSchemaInteger64("CreateTicks", 0, false);
            syncObject.Deleted = xr.ReadBoolean("Deleted", false, false);
            syncObject.DeletionDate = xr.ReadSchemaDateTime("DeletionDate");
            syncObject.DeleteReplica = xr.ReadSchemaGuid("DeleteReplica", true);
            syncObject.UpdateReplica = xr.ReadSchemaGuid("UpdateReplica", true);
            syncObject.UpdateTicks = xr.ReadSchemaInteger64("UpdateTicks", 0, false);
        }
    }
}
