/*
 * Deletes text element values in bulk. It splits a semicolon-separated ID list, queues one DELETE
 * operation per ID, runs the whole queue in a single OMInterface call, and returns null on success
 * or error collection XML on failure.
 */
using System;
using System.Web;
using Welbeza;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.ArtworkProducerEngine    // Namespace declaration
{
    public class TextElementValueEngine : ALBaseEngine
    {
        /// <summary>
        /// Created fresh in each delete call before the input is touched, so the catch block can
        /// always append to it.
        /// </summary>
        private ALErrorCommon objErrorCommon;
        private string ReturnErrorXML;

        public TextElementValueEngine() : base()
        {
        }


        /// <summary>
        /// Overloaded Constructor
        /// </summary>
        public TextElementValueEngine(ulong UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {

        }

        /// Function		:	DeleteTextElementValues
        /// Description		:	This function deletes the TextElementValues whose IDs are passed as a semicolon separated list

        public string DeleteTextElementValues(string TextElementValueIDList)
        {
            OperationQueue objOPQueueDelete = null;
            Operation objOpDelete = null;
            Welbeza.Framework.OMInterface obj_OM = null;
            string str_InXML = null;
            string str_resultXML = null;
            string[] arr_IDs;
            int i;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementValue.cs", this.SessionID.ToString(), "Engine DeleteTextElementValues Starts");

                objErrorCommon = new ALErrorCommon();

                // Split keeps empty entries, so "12;;34" becomes three IDs, the middle one empty,
                // and a trailing semicolon adds an empty last ID. Each entry gets its own DELETE.
                // A null list throws here and is reported through the catch block.
                arr_IDs = TextElementValueIDList.Split(";".ToCharArray());

                objOPQueueDelete = new OperationQueue(false);
            
                // Each operation names the ID and the TEXTELEMENTVALUE entity type, and all of
                // them go into the same queue.
                for(i=0;i< arr_IDs.Length;i++)
                {
                    objOpDelete = new Operation("ENTITY","DELETE");
                    objOpDelete.AddParameter("ENTITYID",arr_IDs[i]);
                    objOpDelete.AddParameter("ENTITYTYPENAME","TEXTELEMENTVALUE");
                    objOPQueueDelete.AddOperation(objOpDelete);
                    objOpDelete = null;
                }
                str_InXML = objOPQueueDelete.Xml;
                obj_OM = new Framework.OMInterface(UserID,Language,TenantName);
                // A non-null reply means failure and is wrapped as the inner detail of a
                // DELETETEXTELEMENTVALUES_FAILED error.
                str_resultXML = obj_OM.Execute(ref str_InXML);
                if(str_resultXML != null)
                {
                    objErrorCommon.AppendError("APENGINE_TEVALUE_DELETETEXTELEMENTVALUES_FAILED",this.GetType().ToString(),"DeleteTextElementValues",null, str_resultXML );
					str_resultXML = objErrorCommon.ErrorCollectionXML;
					return str_resultXML;
                    
                }
                str_resultXML = null;
				return str_resultXML;
            }
            catch(Exception Ex)
            {
                // Exceptions are turned into error collection XML, so callers get a string back
                // instead of an exception.
                objErrorCommon.AppendError("APENGINE_TEVALUE_DELETETEXTELEMENTVALUES_EXCEPTION",this.GetType().ToString(),"DeleteTextElementValues",Ex, ReturnErrorXML );
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
				str_resultXML = ReturnErrorXML;
				return str_resultXML;
            }
            finally
            {
                // The start and end log entries always come in pairs, whichever path the method
                // takes.
                objOPQueueDelete = null;
                objOpDelete = null;
                obj_OM = null;
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementValue.cs", this.SessionID.ToString(), "Engine DeleteTextElementValues Ends");
            }
        }
    }
}
