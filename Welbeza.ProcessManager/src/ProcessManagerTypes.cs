using System;
using System.Collections.Generic;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// The object types IsObjectReferenced(ObjectID, ObjectType, out IsReferenced) tells apart.
    /// </summary>
    public class ObjectTypes
    {
        public const string PROCESS = "PROCESS";
        public const string PACKAGEDEFINITION = "PACKAGEDEFINITION";
    }

    /// <summary>
    /// Whether an activity's timeline has been worked out (YES) or not yet (NO).
    /// </summary>
    public enum TimeLineStatus
    {
        YES,
        NO
    }

    /// <summary>
    /// The timeline status of one activity, for the scheduling worklists.
    /// </summary>
    public class ActivityTLStatus
    {
        public string ActivityID;
        public TimeLineStatus Status;

        public ActivityTLStatus(string ActivityID, TimeLineStatus Status)
        {
            this.ActivityID = ActivityID;
            this.Status = Status;
        }
    }

    /// <summary>
    /// One activity's dates as the timeline recalculation works them out; Modified marks those to be saved.
    /// </summary>
    public class Activity
    {
        public string ActivityID;
        public string ActivityInfoID;
        public DateTime StartDate;
        public DateTime DueDate;
        public DateTime ActualEndDate;
        public string Duration;
        public string Status;
        public bool Modified;

        public Activity(string ActivityID, DateTime StartDate, DateTime DueDate, DateTime ActualEndDate, string ActivityInfoID, string Duration, string Status)
            : this(ActivityID, StartDate, DueDate, ActivityInfoID, Duration, Status)
        {
            this.ActualEndDate = ActualEndDate;
        }

        public Activity(string ActivityID, DateTime StartDate, DateTime DueDate, string ActivityInfoID, string Duration, string Status)
        {
            this.ActivityID = ActivityID;
            this.StartDate = StartDate;
            this.DueDate = DueDate;
            this.ActivityInfoID = ActivityInfoID;
            this.Duration = Duration;
            this.Status = Status;
        }
    }

    /// <summary>
    /// An activity whose dates wait for its predecessors' (queued by the timeline recalculation).
    /// </summary>
    public class ActivityDependancy
    {
        public string DependantActivityID;

        // The other values (predecessor id, activity information id, duration, status) are read again from the
        // process when the dependant activity is scheduled.
        public ActivityDependancy(string DependantActivityID, string PredecessorActivityID, string ActivityInfoID, string Duration, string Status)
        {
            this.DependantActivityID = DependantActivityID;
        }
    }

    /// <summary>
    /// Finds an Activity by its id (as a Predicate&lt;Activity&gt;).
    /// </summary>
    public class ActivityFilter
    {
        private string m_ActivityID;

        public ActivityFilter(string ActivityID)
        {
            m_ActivityID = ActivityID;
        }

        public bool FilterByActivityID(Activity AObj)
        {
            return AObj.ActivityID == m_ActivityID;
        }
    }

    /// <summary>
    /// One process data field passed between a process and a subflow or a web service: the actual and formal
    /// parameter ids, the field's name, type and value, and for a field that relates to another type that type's
    /// name, primary key name and the relationship.
    /// </summary>
    public class ParameterMap
    {
        public string ActualParameterID;
        public string FormalParameterID;
        public string ParameterName;
        public string ParameterValue;
        public string DataType;
        public string TypeName;
        public string TypePrimaryKeyName;
        public string RelationshipName;
        public string TransferType;
        public string OverwriteBinderFiles;

        public ParameterMap()
        {
        }

        public ParameterMap(string ActualParameterID, string FormalParameterID, string ParameterName)
        {
            this.ActualParameterID = ActualParameterID;
            this.FormalParameterID = FormalParameterID;
            this.ParameterName = ParameterName;
        }
    }

    /// <summary>
    /// The data fields stored on one record (entity or facet, by its type name and primary key). Two collections
    /// of the same record are equal, so the callers group the fields of one record together.
    /// </summary>
    public class EntityFacetCollection
    {
        public string TypeName;
        public string PrimaryKeyName;
        public string PrimaryKeyValue;
        // ENTITY or FACET (the Type attribute of the navigation path).
        public string Type;
        public List<ParameterMap> ParameterMapList = new List<ParameterMap>();

        public EntityFacetCollection(string TypeName, string PrimaryKeyName, string PrimaryKeyValue, string Type)
        {
            this.TypeName = TypeName;
            this.PrimaryKeyName = PrimaryKeyName;
            this.PrimaryKeyValue = PrimaryKeyValue;
            this.Type = Type;
        }

        public void AddDataField(ParameterMap DataField)
        {
            ParameterMapList.Add(DataField);
        }

        public override bool Equals(object obj)
        {
            EntityFacetCollection objOther = obj as EntityFacetCollection;
            return objOther != null && objOther.TypeName == TypeName && objOther.PrimaryKeyName == PrimaryKeyName && objOther.PrimaryKeyValue == PrimaryKeyValue;
        }

        public override int GetHashCode()
        {
            return (TypeName + "|" + PrimaryKeyName + "|" + PrimaryKeyValue).GetHashCode();
        }
    }
}
