/*
 * Holds a company's name, description, global id, sync replica and sync knowledge, plus the host
 * address, user id and password for reaching the remote service. Two checks report whether that
 * access data is usable.
 */
using BRADENO.BusinessObjects.Abstract;
using DALTEDOR.Sync;
using DALTEDOR.Sync.Abstract;
using System;

namespace BRADENO.BusinessObjects;

public class Company : ILannelioObject
{
    public override string ToString()
    {
        return $"Company {GlobalId}";
    }
    #region Konstruktor
    public Company()
    {

    }
    public Company(Guid globalId)
    {
        GlobalId = globalId;
    }
    #endregion

    public bool LannolixAccessDataIsEmpty
    {
        get
        {
            // Unlike IsConfiguredForSync, this test uses IsNullOrEmpty for all three values. A
            // password or user id made only of whitespace therefore counts as present here but as
            // missing there.
            return string.IsNullOrEmpty(this.LannolixHostAddress) || string.IsNullOrEmpty(this.LannolixPassword) || string.IsNullOrEmpty(this.LannolixUserId);
        }
    }

    // Compiler heisst bei Pflichtfeldern, sie einmal mit dummy - Wert (  = string.Empty;  ) anzulegen.
    public string Name { get; set; } = string.Empty;
    public Guid GlobalId { get; set; }
    public Guid SyncReplica { get; set; }
    public SyncKnowledge SyncKnowledgeProjects { get; set; } = new SyncKnowledge();
    /// <summary>
    /// A new Company has a non-empty default host but an empty password and user id. Both checks
    /// report missing access data until those two values are set.
    /// </summary>
    public string LannolixHostAddress { get; set; } = "https://<yourDALTEDOR>.smartdata.center";
    public string LannolixPassword { get; set; } = string.Empty;
    public string LannolixUserId { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    #region Überschriebene ISyncable - Methoden


    public bool IsConfiguredForSync()
    {
        if (string.IsNullOrEmpty(this.LannolixHostAddress))
            return false;
        if (string.IsNullOrWhiteSpace(this.LannolixPassword))
            return false;
        if (string.IsNullOrWhiteSpace(this.LannolixUserId))
            return false;

        return true;
    }
    #endregion
}
