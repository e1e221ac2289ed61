namespace Welbeza
{
    public enum DAM_AssetDescriptorLevel
    {
        CURRENTSECTION,
        CURRENTANDALLSUBSECTIONS,
        // Other spellings of the members above, as other parts write them.
        SubSection = CURRENTANDALLSUBSECTIONS
    }
    public enum DAM_SecurityPolicyLevel
    {
        CURRENTSECTION,
        CURRENTANDIMMIDIATESUBSECTIONS,
        CURRENTANDALLSUBSECTIONS,
        // Other spellings of the members above, as 013 writes them (Section and LEVEL1DISCOVER are new, not yet stored, sections).
        ASSET = CURRENTSECTION, SECTION = CURRENTANDIMMIDIATESUBSECTIONS, SECTIONSUB = CURRENTANDALLSUBSECTIONS,
        Section = CURRENTSECTION, LEVEL1DISCOVER = CURRENTSECTION
    }
    public enum MWB_TimeLineEvents
    {
        ADD_PREDECESSOR,
        DELETE_PREDECESSOR,
        ADD_DELETE_PREDECESSOR,
        CALCULATE_COMPLETE_TIMELINE,
        TASK_DURATION_CHANGED,
        /// <summary>
        /// NONE is not first, so a default or unset value of this enum is ADD_PREDECESSOR, not
        /// NONE.
        /// </summary>
        NONE,
        TASK_COMPLETED_CANCELLED,
        STEP_COMPLETED_CANCELLED,
        DELETE_SUCCESSOR
    }
    /// <summary>
    /// NORMAL is listed first so it is the default value; members take implicit values by position,
    /// so reordering changes any stored numbers.
    /// </summary>
    public enum PriorityType
    {
        NORMAL,
        LOW,
        HIGH,
        // Other spellings of the members above, as other parts write them.
        Normal = NORMAL
    }
    public enum QueueAccessMode
    {
        SendMessage,
        ReadMessage,
        // Other spellings of the members above, as other parts write them.
        Send = SendMessage,
        SEND = SendMessage,
        QueueSend = SendMessage,
        Receive = ReadMessage
    }
    public enum Report_OperatorList
    {
        LIKE,	        
        EQUALTO
    }
}
