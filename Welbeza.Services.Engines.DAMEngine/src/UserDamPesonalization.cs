/*
 * Reads and saves the current user's DAM personalization settings through framework services. The
 * save method parses the incoming XML only to see whether an ID element is present, then queues
 * one ENTITY operation: update if the ID exists, create if not. It runs the serialized queue
 * through the OMInterface under the base engine's user, language and tenant. The read method runs
 * a one-result USER search filtered by the current user ID and hands the personalization
 * configuration facet back through its ref argument. Both methods return null on success and the
 * shared error object's collection XML on failure.
 */
using System;
using System.Xml;

using Welbeza.Framework;
using Welbeza.Diagnostic;
namespace Welbeza.Services.Engines.DAMEngine 
{
    /// <summary>
    /// This class is extension of DAMEngine to attend user personalization.
    /// </summary>
    public class UserDAMPesonalization : ALBaseEngine
    {
        #region Private Declarations
        private OperationQueue QMQueueObj = null;
        private Operation OperObj = null;
        private Welbeza.Framework.OMInterface OMIObj = null;
        private string ErrorXML = null;
        private string OperationXML = null;
        private ALEngineError ALEngineErrorObj = null;
        private SearchHelper SearchObj = null;
        #endregion

        #region Namespace(s)
        /// <summary>
        /// UserDAMPesonalization class constructor does the initialization of passed attributes.
        /// </summary>
        /// <param name="UserID">User ID to process user request by userID basis.</param>
        /// <param name="Language">User Language to play with DB</param>
        public UserDAMPesonalization(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            // Created once per instance, so both public methods append their failures to this same
            // object.
            ALEngineErrorObj = new ALEngineError();
        }
        /// <summary>
        /// In case of existing UserDAMPesonalizationId exist user record update else create new user record using UserDAMPesonalisationXML
        /// </summary>        
        /// <returns></returns>
        public string UpdateUserDAMPesonalization(string UserDAMPesonalizationXML)
        {
            string ReturnXML = null;
            XmlDocument UserCatalogerPreferencesXMLDOM = null;
            XmlNode UserCatalogerPreferencesNode = null;
            string UserCatalogerPreferencesId = null;
            try
            {
                QMQueueObj = new OperationQueue(true);
                UserCatalogerPreferencesXMLDOM = new XmlDocument();
                UserCatalogerPreferencesXMLDOM.LoadXml(UserDAMPesonalizationXML);
                // The path is relative to the document, so the root must be USERDAMPERSONALIZATION
                // with a direct USERDAMPERSONALIZATIONID child; any other shape yields null here
                // and falls through to the create branch.
                UserCatalogerPreferencesNode = UserCatalogerPreferencesXMLDOM.SelectSingleNode(@"USERDAMPERSONALIZATION/USERDAMPERSONALIZATIONID");
                if (UserCatalogerPreferencesNode != null)
                {
                    UserCatalogerPreferencesId = UserCatalogerPreferencesNode.InnerText;
                }
                // Only presence is tested, not content: an empty ID element gives an empty,
                // non-null string and still selects UPDATEDATA, while a missing element selects
                // CREATEDATA.
                if (UserCatalogerPreferencesId != null)
                {
                    // This operation is used to update the existing user DAMPesonalization Information 
                    OperObj = new Operation("ENTITY", "UPDATEDATA");
                    // The caller's XML is passed through unchanged; the parsed DOM is used only
                    // for the branch decision.
                    OperObj.AddParameter("INPUTXML", UserDAMPesonalizationXML);
                    QMQueueObj.AddOperation(OperObj);
                }
                else
                {
                    //	This operation is used to create the new user DAMPesonalization.
                    OperObj = new Operation("ENTITY", "CREATEDATA");
                    OperObj.AddParameter("INPUTXML", UserDAMPesonalizationXML);
                    QMQueueObj.AddOperation(OperObj);
                }
                // Read after the operation is queued so the serialized queue contains it.
                OperationXML = QMQueueObj.Xml;
                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // Only the returned string decides the outcome; a non-null value means the queued
                // operation failed.
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_USERDAMPERSONALIZATION_UPDATEUSERDAMPERSONALIZATIONFAILED", this.GetType().ToString(), "UpdateUserDAMPesonalization", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception ex)
            {
                // Malformed input XML from LoadXml also lands here, so it is logged under the
                // tenant and reported like any other failure.
                ReturnXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ReturnXML);
                ALEngineErrorObj.AppendError("DAMENGINE_USERDAMPERSONALIZATION_UPDATEUSERDAMPERSONALIZATIONFAILED", this.GetType().ToString(), "UpdateUserDAMPesonalization", ex, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            // Null signals success; callers should test for null rather than parse the result.
            return null;
        }
        /// <summary>
        /// Get the UserCatalogerPreferences of the specific user
        /// </summary>
        /// <returns></returns>
        public string GetUserCatalogerPreferences(ref string UserCatalogerPreferences)
        {
            string ReturnXML = null;
            try
            {
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.MaxResultSize = 1;// is set to 1 as in the user xml there is only on level for all user
                SearchObj.Init("USER", "ENTITY");
                // Filtering on the engine's own user ID limits the search to the caller's record.
                SearchObj.AddFilter("USERID", "EQUALTO", this.UserID.ToString(), false, "USER");
                SearchObj.AddFields("USERID", "USER");
                // Requests the CONFIGURATIONXML facet from the USER_DAMPERSONALISATION child,
                // which holds the stored personalization.
                SearchObj.AddFields("FACET", "CONFIGURATIONXML", "USER.USER_DAMPERSONALISATION");
                // Reset before the search so the caller's earlier value is not returned as if it
                // were a result.
                UserCatalogerPreferences = null;
                // Results come back through the ref argument; the return value carries only
                // errors.
                ErrorXML = SearchObj.DoSearch(ref UserCatalogerPreferences);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_USERDAMPERSONALIZATION_USERDAMPERSONALIZATIONREADFAILED", this.GetType().ToString(), "GetUserCatalogerPreferences", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception ex)
            {
                ReturnXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ReturnXML);
                ALEngineErrorObj.AppendError("DAMENGINE_USERDAMPERSONALIZATION_USERDAMPERSONALIZATIONREADFAILED", this.GetType().ToString(), "GetUserCatalogerPreferences", ex, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            // Null means the search succeeded and UserCatalogerPreferences holds the result XML.
            return null;
        }
        #endregion
    }
}
