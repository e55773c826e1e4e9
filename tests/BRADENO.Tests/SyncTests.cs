/*
 * Checks knowledge-based synchronisation between two SyncObjectCollection replicas of ProjectDto.
 * Items are copied through JSON between replicas, so no object is shared and only serialised state
 * counts. The first test sends new items and a later deletion from A to B, and checks that
 * extracting again against B's updated knowledge returns nothing. The second checks that a stale
 * incoming copy does not overwrite B's newer edit, and that deletions older than
 * DaysUntilFinalDeletion are neither extracted nor merged in.
 */
using System.Text.Json;
using DALTEDOR.Sync;
using DALTEDOR.Sync.Abstract;
using DALTEDOR.Sync.BusinessObjects;
using DALTEDOR.Sync.Concrete;
using Xunit;

namespace BRADENO.Tests;

public class SyncTests
{
    /// <summary>Items travel between replicas as copies, as they would over the wire.</summary>
    static SyncObjectCollection<ProjectDto> Transfer(ISyncObjectCollection<ProjectDto> items) =>
        new(JsonSerializer.Deserialize<List<ProjectDto>>(JsonSerializer.Serialize(items.AsEnumerable()))!);

    /// <summary>
    /// Init ties the new item to the given replica and knowledge before it is added to a
    /// collection.
    /// </summary>
    static ProjectDto NewProject(string name, Guid replica, SyncKnowledge knowledge)
    {
        var project = new ProjectDto { GlobalId = Guid.NewGuid(), Name = name };
        project.Init(replica, knowledge);
        return project;
    }

    [Fact]
    public void NewerItemsAndADeletionReachThePartnerByKnowledge()
    {
        Guid replicaA = Guid.NewGuid(), replicaB = Guid.NewGuid();
        SyncKnowledge knowledgeA = new(), knowledgeB = new();
        var a = new SyncObjectCollection<ProjectDto>
            { NewProject("Dam", replicaA, knowledgeA), NewProject("Bridge", replicaA, knowledgeA) };
        var b = new SyncObjectCollection<ProjectDto>();

        b.Merge(replicaA, Transfer(a.ExtractNewerItems(knowledgeB)), knowledgeB);
        Assert.Equal(new[] { "Dam", "Bridge" }, b.Select(p => p.Name));
        // After the merge knowledgeB already covers both items, so nothing is newer.
        Assert.Empty(a.ExtractNewerItems(knowledgeB));

        // Deleting marks the item rather than removing it, so it becomes newer again and travels
        // as a change.
        a.First().Delete(replicaA, knowledgeA);
        var changes = a.ExtractNewerItems(knowledgeB);
        Assert.Equal("Dam", Assert.Single(changes).Name);
        b.Merge(replicaA, Transfer(changes), knowledgeB);
        Assert.True(b.Single(p => p.Name == "Dam").Deleted);
        // B keeps the deleted Dam alongside Bridge rather than removing it.
        Assert.Equal(2, b.Count);
        Assert.Empty(a.ExtractNewerItems(knowledgeB));
    }

    [Fact]
    public void MergeKeepsTheNewerOwnChangeAndExtractLeavesOutExpiredDeletions()
    {
        Guid replicaA = Guid.NewGuid(), replicaB = Guid.NewGuid();
        SyncKnowledge knowledgeA = new(), knowledgeB = new();
        var a = new SyncObjectCollection<ProjectDto> { NewProject("Dam", replicaA, knowledgeA) };
        var b = Transfer(a);
        var stale = Transfer(a);
        b.First().Name = "Dam north";
        b.First().Update(replicaB, knowledgeB);

        // The stale copy from A predates B's own Update, so B keeps its edit.
        b.Merge(replicaA, stale, knowledgeB);
        Assert.Equal("Dam north", Assert.Single(b).Name);
        Assert.True(knowledgeB.IsNewer(replicaA, stale.First().UpdateTicks));

        var expired = NewProject("Old", replicaA, knowledgeA);
        expired.Delete(replicaA, knowledgeA);
        // Backdated one day past the final-deletion period.
        expired.DeletionDate = DateTime.UtcNow.AddDays(-BaseSyncableObject.DaysUntilFinalDeletion - 1);
        a.Add(expired);
        // Even against empty knowledge, the expired deletion is left out and only Dam is
        // extracted.
        Assert.Equal("Dam", Assert.Single(a.ExtractNewerItems(new SyncKnowledge())).Name);

        // The expired deletion is dropped on merge too, while the new Tunnel item is added after
        // B's existing item.
        b.Merge(replicaA, Transfer(new SyncObjectCollection<ProjectDto> { expired, NewProject("Tunnel", replicaA, knowledgeA) }), knowledgeB);
        Assert.Equal(new[] { "Dam north", "Tunnel" }, b.Select(p => p.Name));
    }
}
