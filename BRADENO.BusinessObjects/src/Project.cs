/*
 * A synced project record holding the owning company's id and name, its name and description (both
 * starting as empty strings), an archive flag, and a SyncKnowledge instance created for each
 * project. The three-argument constructor sets the company id, company name and GlobalId; the
 * empty constructor leaves the company id at Guid.Empty and the company name null.
 */
using DALTEDOR.Sync;
using System;
using BRADENO.BusinessObjects.Abstract;
using DALTEDOR.Sync.Abstract;

namespace BRADENO.BusinessObjects
{
    public class Project : BaseSyncableObject, ILannelioObject
    {
        public override string ToString()
        {
            return $"Project {GlobalId}";
        }

        #region Database

        public Guid CompanyGlobalId { get; set; }

        public string CompanyName { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool Archived { get; set; }

        public SyncKnowledge SyncKnowledgeInclinoData { get; set; } = new SyncKnowledge();

        #endregion

        #region Konstruktor

        public Project(Guid companyGlobalId, string companyName, Guid projectGlobalId)
        {
            CompanyGlobalId = companyGlobalId;
            CompanyName = companyName;
            GlobalId = projectGlobalId;
        }

        public Project()
        {
        }

        #endregion


    }
}
