/*
 * Holds view state shared through one static instance: which entities are toggled, plus an index
 * and row count per id. The exclusion set reads differently by type. For Comment and WorkItems,
 * presence in the set means enabled; for every other type it means disabled. So comments and work
 * items start disabled and other types start enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant;

internal sealed class ViewStateTracker
{
    private readonly HashSet<Tuple<Guid, ReviewViewEntityType>> excludedEntities = new HashSet<Tuple<Guid, ReviewViewEntityType>>();
    private Dictionary<Guid, Tuple<int, int>> observableWorkitemDeletionIndicies = new Dictionary<Guid, Tuple<int, int>>();
    
    private ViewStateTracker()
    {
    }

    private static ViewStateTracker fallBackInstance = new ViewStateTracker();

    public static ViewStateTracker GetInstance()
    {
        return fallBackInstance;
    }

    public bool IsEntityEnabled(Guid id, ReviewViewEntityType type)
    {
        if (this.excludedEntities.Contains(new Tuple<Guid, ReviewViewEntityType>(id, type)))
            return type == ReviewViewEntityType.Comment || type == ReviewViewEntityType.WorkItems;

        return !(type == ReviewViewEntityType.Comment || type == ReviewViewEntityType.WorkItems);
    }

    /// <summary>
    /// Unknown ids return (-1, -1), the same pair that SetPosition treats as clearing an entry.
    /// </summary>
    public Tuple<int, int> GetPosition(Guid id)
    {
        Tuple<int, int> result;
        if (this.observableWorkitemDeletionIndicies.TryGetValue(id, out result))
            return result;
        return new Tuple<int, int>(-1, -1);
    }

    public void SetEntityToggle(Guid id, ReviewViewEntityType type, bool include)
    {
        var key = new Tuple<Guid, ReviewViewEntityType>(id, type);

        if (include)
        {
            if (type == ReviewViewEntityType.Comment || type == ReviewViewEntityType.WorkItems)
                this.excludedEntities.Add(key);
            else
                this.excludedEntities.Remove(key);
        }
        else
        {
            if (type == ReviewViewEntityType.Comment || type == ReviewViewEntityType.WorkItems)
                this.excludedEntities.Remove(key);
            else
                this.excludedEntities.Add(key);
        }
    }

    /// <summary>
    /// An entry is kept if either value is meaningful. For example, (-1, 0) removes the id, while
    /// (-1, 3) and (0, 0) are both stored.
    /// </summary>
    public void SetPosition(Guid id, int actualIndex, int rowCount)
    {
        if (actualIndex >= 0 || rowCount > 0)
        {
            this.observableWorkitemDeletionIndicies[id] = new Tuple<int, int>(actualIndex, rowCount);
        }
        else
        {
            this.observableWorkitemDeletionIndicies.Remove(id);
        }
    }
}
