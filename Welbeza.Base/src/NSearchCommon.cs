/*
 * Holds the plain data that describes a search, plus a few static helpers used while building SQL
 * text for it. A HierarchyObject carries the criteria for one object type: its table and key, its
 * paging settings, and lists of requested fields, filters, sorts, aggregates and group-by
 * expressions, each list created empty by its constructor. SortPartition groups Predecessor and
 * Sibling entries. NSearchCommon extends WelbezaBase, so it carries the user, language and tenant.
 * It adds hashtables, counters and lists for one search run, and helpers that map operator and
 * privilege names to values, build a select clause and check parenthesis balance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System;
namespace Welbeza
{
    #region FieldCollection class
    /// <summary>
    /// One requested output column of a search object; all fields are public and set directly by
    /// callers, with no checks here.
    /// </summary>
    public class FieldCollection
    {
        public string m_FieldName;        
        public string m_FieldDataType;
        public string m_Alias;        
        public string m_RelationshipName;
        public bool m_IsHidden;
        public string m_StructureColumnName;
        public bool m_IsSortRequested;
        public string m_SortType;
        public bool m_IsPrimaryKey;
        /// <summary>
        /// Unlike the other members, this flag is a string and starts as "NO" rather than null, so
        /// a caller that never sets it still reads a non-null value.
        /// </summary>
        public string m_IsFileRequired = "NO";
        public string m_TransferMode;
        public int m_FieldSize;
        public string m_SchemaID;
    }
    #endregion

    #region AggregateAttributes class
    /// <summary>
    /// An aggregate entry that pairs a function name with a field name, a relationship name and an
    /// alias.
    /// </summary>
    public class AggregateAttributes
    {
        public string m_FieldName;
        public string m_RelationshipName;
        public string m_Alias;
        public string m_FunctionName;
        /// <summary>
        /// Starts true, so a new entry is marked distinct until a caller clears it.
        /// </summary>
        public bool m_IsDistinct = true;
    }
    #endregion

    #region SortSpecification class
    /// <summary>
    /// One sort key for a search object; HierarchyObject keeps these in SortSpecificationList.
    /// </summary>
    public class SortSpecification
    {
        public int m_SortSequence;
        public string m_SortFieldName;
        public string m_RelationshipName;
        public string m_SortOrder;        
    }
    #endregion

    #region FilterCollection class
    /// <summary>
    /// One filter condition with its field, operator and value, an associated XML node, and flags
    /// and string lists used while it is processed.
    /// </summary>
    public class FilterCollection
    {
        public string m_FieldName;
        public string m_Operator;
        public string m_FieldValue;        
        public string m_RelationshipName;
        public bool m_IsCaseSensitive;
        public string m_IsParent;
        public int m_FilterID;        
        public XmlNode m_XMLNode;
        public bool m_IsProcessedForFilterCombination;
        public bool m_IsINOptimized;
        public List<string> m_FieldValueParameterized;        
        public string m_FieldDataType;
        public List<string> m_ParameterizedVariables;
        /// <summary>
        /// Creates both string lists empty so callers can Add to them at once; the other fields
        /// keep their defaults of null strings, false flags and a zero ID.
        /// </summary>
        public FilterCollection() {
            m_FieldValueParameterized = new List<string>();
            m_ParameterizedVariables = new List<string>(); 
        }
    }

    #endregion

    #region GroupByExpression class
    /// <summary>
    /// Wraps one group-by expression string; HierarchyObject keeps these in GroupByExpressionList.
    /// </summary>
    public class GroupByExpression
    {
        public string Expression;
    }
    #endregion

    #region HierarchyObject class
    /// <summary>
    /// HierarchyObject class that encapsulates the search criteria for firing the search for one object.
    /// </summary>
    public class HierarchyObject
    {
        public long m_TagID;
        public string m_CollectionName;
        public long m_ParentID;
        public string m_RelationshipName;        
        public string m_TableName;
        public string m_PrimaryKeyName;
        public string m_PrivilegeLevel;
        public string m_ObjectType;
        public UInt64 m_ObjectTypeID;
        public string m_ObjectTypeName;
        public string m_ObjectAliasName;
        public string m_FilterCombination;
        public UInt64 m_MaxResultSize;
        public string m_SimpleSearchString;
        public bool m_IsRelatedEntity;
        public UInt64 m_RelationshipTypeID;        
        public long m_ActualTagID;
        public string m_ColumnList;      
        public string m_EveryOneUserTableName;
        public string m_PrimaryKeyforTableVariable;
        public string m_ContainerName;
        public bool m_IsHierarchyObjectProcessed;
        /// <summary>
        /// A non-generic SortedList, so its keys and values are object-typed and the keys must be
        /// comparable with each other; the constructor does not create it, so it stays null until
        /// assigned.
        /// </summary>
        public SortedList m_RelatedFacetTypes;
        public bool m_IsSearch_In_All_Facets;
        public bool m_IsSearchAllFacets;
        /// <summary>
        /// The constructor creates neither this StringBuilder nor DocumentSearchQueryBuilder, so
        /// both stay null until a caller assigns one.
        /// </summary>
        public StringBuilder SimpleSearchQueryBuilder;
        public int m_RelatedObjectLevel;
        public int m_RelatedObjectNumber;
        public bool m_IsSimpleSearchCaseSensitive;
        /// <summary>
        /// Starts at -1 rather than 0, a value distinct from any count a query can return.
        /// </summary>
        public long m_ThresholdResultCount = -1;
        public bool m_IsFileRequired;
        public bool m_DoPaging;
        public string m_PagingSortField;
        /// <summary>
        /// Paging defaults to page 1, one record per page and the order string "ASC", so a caller
        /// that turns on m_DoPaging without setting these still has non-zero page values.
        /// </summary>
        public int m_PageNumber = 1;
        public int m_RecordsPerPage = 1;
        public string m_PagingSortFieldOrder = "ASC";
        public bool m_IsFilterCombinationAdded;
        public bool m_IsSearchInDocuments;
        public StringBuilder DocumentSearchQueryBuilder;
        public string m_FileRelationships;
        /// <summary>
        /// The constructor creates all six lists empty, so code that iterates them needs no null
        /// check; CustomFieldCollectionList uses the same FieldCollection type as
        /// FieldCollectionList.
        /// </summary>
        public List<FieldCollection> FieldCollectionList;
        public List<AggregateAttributes> AggregateAttrList;
        public List<SortSpecification> SortSpecificationList;
        public List<FilterCollection> FilterCollectionList;
        public List<GroupByExpression> GroupByExpressionList;
        public List<FieldCollection> CustomFieldCollectionList;
               
               
        

        /// <summary>
        /// Creates every List member empty; SortedList, StringBuilder and string members stay null,
        /// and numeric members keep their declared or default values.
        /// </summary>
        public HierarchyObject()
        {
            FieldCollectionList = new List<FieldCollection>();
            AggregateAttrList = new List<AggregateAttributes>();
            SortSpecificationList = new List<SortSpecification>();
            FilterCollectionList = new List<FilterCollection>();
            GroupByExpressionList=new List<GroupByExpression>();
            CustomFieldCollectionList = new List<FieldCollection>();

        }

        /// <summary>
        /// Formats as "(table) type name": with m_TableName "Orders" and m_ObjectTypeName "Order"
        /// it returns "(Orders) Order"; string.Format writes null arguments as empty text, so it
        /// gives "() " when both are null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("({0}) {1}", m_TableName, m_ObjectTypeName);
        }
    }
    #endregion

    #region RelationshipCollection class
    /// <summary>
    /// Holds a relationship name with an assembly alias name and an unsigned 64-bit relationship
    /// type ID.
    /// </summary>
    public class RelationshipCollection
    {
        public string m_RelationshipName;
        public string m_AssemblyAliasName;
        public UInt64 m_RelationshionTypeId;
    }
    #endregion

    #region TableVariableCollection class
    /// <summary>
    /// Describes one table variable: its name, a query string, its key column and a filter ID kept
    /// as a string, unlike FilterCollection.m_FilterID, which is an int.
    /// </summary>
    public class TableVariableCollection
    {
        public string m_TableVariableName;
        public string m_Query;
        public string m_TableVariablePrimaryKey;
        public string m_FilterID;
        public bool m_IsTableVariableInWhereClause;
    }
    #endregion

    #region Predecessor class
    /// <summary>
    /// Holds a start column and a field count, with IDs that link the entry to a predecessor and a
    /// sort partition; Sibling extends it.
    /// </summary>
    public class Predecessor
    {
        public string m_RelationshipName;
        public int m_StartColumnNumber;
        public int m_NumberofFields;
        public long m_PredecessorID;
        public long m_SortPartitionID;
        public int m_RelatedObjectLevel;
    }
    #endregion

    #region SortPartitionColumnTagIDPair class
    public class SortPartitionColumnTagIDPair
    {
        public long TagID;
        public long ParentID;
        public string SortPartitionColumnName;
        public string SortPartitionStructColumnName;
    }
    #endregion

    #region SortPartitionNamedValue class
    public class SortPartitionNamedValue
    {
        public string SortPartitionName;
        public string SortPartitionValue;
        public string SortPartitionType;
    }
    #endregion

    #region Sibling class
    /// <summary>
    /// A Predecessor with one extra int, m_SortValue; because it derives from Predecessor, a
    /// Sibling can also be stored in a List&lt;Predecessor&gt;.
    /// </summary>
    public class Sibling : Predecessor
    {
        public int m_SortValue;
    }
    #endregion

    #region SortPartition class
    public class SortPartition
    {
        public long m_NodeID;
        public long m_ParentID;
        public int m_StartColumnNumber;
        public long m_SortPartitionID;
        public string m_SortPartitionColumnName;
        public string m_RelationshipName;        
        public List<Sibling> SiblingList;
        public List<Predecessor> PredecessorList;
        /// <summary>
        /// Creates both lists empty so siblings and predecessors can be added directly.
        /// </summary>
        public SortPartition()
        {
            SiblingList = new List<Sibling>();
            PredecessorList = new List<Predecessor>();
        }
    }
    #endregion

    #region ConfigConstantAttributes class
    /// <summary>
    /// Attribute names for paging, declared as static fields rather than const, so they can be
    /// reassigned at run time and are not inlined into other assemblies.
    /// </summary>
    public class ConfigConstantAttributes
    {
        public static string ATTRIB_RECORDS_PER_PAGE = "RecordsPerPage";
        public static string ATTRIB_PAGE_NUMBER = "PageNumber";
    }
    #endregion

    #region WelbezaBase class
    /// <summary>
    /// Carries the caller context that derived classes share: user, session, language and tenant.
    /// Each constructor sets a different subset, and anything not passed stays 0 or null; for
    /// example, the three-argument form leaves SessionID at 0.
    /// </summary>
    public class WelbezaBase
    {
        #region Instance variables
        private UInt64 m_UserID;
        private string m_CurrentLanguage;
        private string m_TenantName;
        private UInt64 m_SessionID;
        #endregion

        #region Public Properties
        public UInt64 UserID
        {
            get { return m_UserID; }
            set { m_UserID = value; }
        }

        public string CurrentLanguage
        {
            get { return m_CurrentLanguage; }
            set { m_CurrentLanguage = value; }
        }

        public string TenantName
        {
            get { return m_TenantName; }
            set { m_TenantName = value; }
        }

        public UInt64 SessionID
        {
            get { return m_SessionID; }
            set { m_SessionID = value; }
        }
        #endregion

        #region Constructors
        public WelbezaBase()
        {            
        }

        public WelbezaBase(string TenantName)
        {            
            m_TenantName = TenantName;
        }

        public WelbezaBase(UInt64 UserID,
                            string CurrentLanguage,
                            string TenantName)
        {            
            this.m_UserID = UserID;
            this.m_CurrentLanguage = CurrentLanguage;
            this.m_TenantName = TenantName;
        }

        public WelbezaBase(UInt64 SessionID,
                            UInt64 UserID,
                            string CurrentLanguage,
                            string TenantName)
        {
            this.m_UserID = UserID;
            this.m_SessionID = SessionID;
            this.m_CurrentLanguage = CurrentLanguage;
            this.m_TenantName = TenantName;
        }
        #endregion
    }
    #endregion

    #region NSearchCommon class
    /// <summary>
    /// Holds the state of one search run on top of the caller context. Most fields are public and
    /// filled by callers; only the hashtables, the RelatedObjectNumber array and two flags get
    /// values here.
    /// </summary>
    public class NSearchCommon : WelbezaBase
    {
        #region Internal Variables
        /// <summary>
        /// Five non-generic hashtables created empty for each instance; keys and values are
        /// object-typed, so lookups need casts and a missing key yields null.
        /// </summary>
        public Hashtable m_TagObjectType = new Hashtable();
        public Hashtable m_TagStartColumn = new Hashtable();
        public Hashtable m_TagNumColumns = new Hashtable();
        public Hashtable m_OrdinalColumn = new Hashtable();  
        public Hashtable m_OrdinalIsXML = new Hashtable();                
        public int m_StartColumn;
        public UInt64 m_EveryOneUserID;
        public string m_GroupIDList;
        public int m_TotalNumberOfFields;
        public int m_ParentNodeNumber;
        public const int m_OnlyBinderFields = 35;
        public const int m_OnlyFileFields = 19;
        public const int m_BinderandFileFieldsCount = 53;        
        public SortedList m_SortPartitionColumnsList;                
        public List<SortPartition> SortPartitionList;
        public List<HierarchyObject> HierarchyObjectList;
        /// <summary>
        /// Starts true, so the flag is set on every new instance unless a caller clears it.
        /// </summary>
        public bool IsAuthorizationRequired = true;
        public SortedList m_StructureSortPartitionList;
        /// <summary>
        /// A fixed array of 15 zeros; indexes 0 through 14 are valid, and any other index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int[] RelatedObjectNumber = new int[15];
        public XmlDocument InputXMLDocument;
        public SortedList m_BinderFields;
        public SortedList m_FileFields;
        public SortedList m_AssoFileBinderFields;
        public SortedList m_FieldCollectionList;
        public ArrayList m_UniqueIDList;
        public bool IsFileSystemRequired;
        public int ColumnNumberCount;
        public List<SortPartitionColumnTagIDPair> m_SPColTagIDList;
        public bool IsFileBinderFieldsFetched = false;
        public int FilterTableVar_Count;
        public string GroupIDList;
        public string m_DummyQuery;
        public string m_DummyFieldname;
        public bool m_Paging;                        
        #endregion

        #region Public Methods

        /// <summary>
        /// This is the only constructor declared, so SessionID starts at 0 and has to be set
        /// through the property.
        /// </summary>
        public NSearchCommon(UInt64 UserID, string CurrentLanguage, string TenantName):base(UserID, CurrentLanguage, TenantName)
        { 
            
        }

        /// <summary>
        /// Return appropriate Operator Value 
        /// </summary>
        /// <param name="Operator"></param>
        /// <returns></returns>
        public static string GetSearchOperatorValue(string Operator)
        {
            // Compares the name in upper case, so "equalTo" and "EQUALTO" both give " =". A null
            // name throws NullReferenceException from ToUpper, and an unrecognised name returns an
            // empty string.
            string strOperator = "";
            switch (Operator.ToUpper())
            {
                // ENDSWITH, STARTSWITH and CONTAINS all collapse to LIKE, so the returned text
                // alone does not tell them apart.
                case "ENDSWITH":
                case "STARTSWITH":
                case "CONTAINS":
                case "LIKE":
                    strOperator = " LIKE";
                    break;
                case "EQUALTO":
                    strOperator = " =";
                    break;
                case "GREATERTHAN":
                    strOperator = " >";
                    break;
                case "LESSTHAN":
                    strOperator = " <";
                    break;
                case "GREATERTHANEQUALTO":
                    strOperator = " >=";
                    break;
                case "LESSTHANEQUALTO":
                    strOperator = " <=";
                    break;
                case "NOTEQUALTO":
                    strOperator = " <>";
                    break;
                case "IN":
                    strOperator = " IN";
                    break;
                // INRANGE maps to BETWEEN, the one result without a leading space; every other
                // result begins with a space.
                case "INRANGE":
                    strOperator = "BETWEEN";
                    break;
                case "NOTIN":
                    strOperator = " NOT IN";
                    break;
                case "NOTLIKE":
                    strOperator = " NOT LIKE";
                    break;
                case "IS":
                    strOperator = " IS";
                    break;
                // This label contains a space, so only the spaced form "IS NOT" matches, and
                // "ISNOT" falls through to the empty result.
                case "IS NOT":
                    strOperator = " IS NOT";
                    break;
            }
            return strOperator;
        }

        /// <summary>
        /// Get Privilege Value from Privilege name
        /// </summary>
        /// <param name="PrivilegeName"></param>
        /// <returns></returns>
        public static Int32 GetPrivilegeValueFromName(string PrivilegeName)
        {
            // Maps a privilege name, in any letter case, to the integer value of the matching
            // OMPrivileges member; an unknown name returns 0, and a null name throws
            // NullReferenceException.
            Int32 NumericPrivilegeValue = 0;
            switch (PrivilegeName.ToUpper())
            {
                case "NOACCESS":
                    NumericPrivilegeValue = (int)OMPrivileges.NOACCESS;
                    break;
                case "READ":
                    NumericPrivilegeValue = (int)OMPrivileges.READ;
                    break;
                case "WRITE":
                    NumericPrivilegeValue = (int)OMPrivileges.WRITE;
                    break;
                case "DELETE":
                    NumericPrivilegeValue = (int)OMPrivileges.DELETE;
                    break;
                case "DENY":
                    NumericPrivilegeValue = (int)OMPrivileges.DENY;
                    break;
            }
            return NumericPrivilegeValue;
        }

        /// <summary>
        /// Select clause Statement for the Entity Type
        /// </summary>
        /// <param name="EntityTypeNode"></param>
        /// <returns></returns>
        public static string GetSelectClauseForObject(XmlNode EntityTypeNode)
        {
            // Reads the TABLENAME and PRIMARYKEY child elements and inserts their text as it is:
            // TABLENAME "Orders" with PRIMARYKEY "OrderID" gives "SELECT OrderID FROM Orders". If
            // either child is missing, SelectSingleNode returns null and the InnerText access
            // throws NullReferenceException.
            StringBuilder SB = null;
            string tableName = "";
            string primaryKeyName = "";            
            tableName = EntityTypeNode.SelectSingleNode("TABLENAME").InnerText;
            primaryKeyName = EntityTypeNode.SelectSingleNode("PRIMARYKEY").InnerText;
            SB = new StringBuilder();
            SB.AppendFormat("SELECT {0} FROM {1}", primaryKeyName, tableName);           
            return SB.ToString();
        }

        /// <summary>
        /// Validate Filter Combination - Paranthesis balancing
        /// </summary>
        /// <param name="FilterCombinationString"></param>
        /// <returns></returns>
        public static bool ValidateFilterCombination(string FilterCombinationString)
        {
            // Counts parentheses with a stack and ignores every other character; null or empty
            // input returns false. "(1 AND (2 OR 3))" pushes twice and pops twice, ending empty,
            // so it returns true. ")1(" fails at the first character because nothing is open.
            // "((1)" ends with one entry left and returns false.
            Stack charStack = null ;
            if (FilterCombinationString != null && FilterCombinationString != "")
            {
                charStack = new Stack();

                char[] FilterCombinationChars = FilterCombinationString.ToCharArray();
                foreach (char FilterCombinationChar in FilterCombinationChars)
                {
                    switch (FilterCombinationChar)
                    {
                        case '(':
                            // Only the number of entries matters; the pushed string is never read
                            // back.
                            charStack.Push(FilterCombinationChar.ToString());
                            break;
                        case ')':
                            if (charStack.Count == 0)
                                return false;
                            charStack.Pop();
                            break;
                    }
                }
                if (charStack.Count == 0)
                        return true;
                else 
                  return false ;
            }
            return false;          
        }

        /// <summary>
        /// A static field shared by every instance, separate from the per-instance
        /// m_EveryOneUserID; it is not readonly, so any code can change it for the whole process.
        /// </summary>
        public static int EveryOneID = 500;
        #endregion
    }
    #endregion
}
