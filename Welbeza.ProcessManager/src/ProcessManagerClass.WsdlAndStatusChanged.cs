/*
 * Stamps reviewer markup onto PDF pages with iTextSharp, wraps the create, update and delete calls
 * for registered WSDL entities, and moves a workflow forward when an activity or process changes
 * status. Each annotation method reads page number, position, size and color from a Hashtable. It
 * passes the rectangle through getBounds with the page size, builds an annotation from the comment
 * stored under key 0, adds it to the stamper and hands the rest to AddComments. The WSDL and
 * status methods return null on success and serialized error XML otherwise. The status handlers
 * load hierarchical XML through OMInterface, navigate it with XPath and act only on a few
 * previous/new status pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

using Welbeza.Services;

using Welbeza.Framework;
using Welbeza.Services.Engines;
using ftp = System.Net.WebRequestMethods.Ftp;
using Welbeza.Diagnostic;
using System.Net;

using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.annotations;
using iTextSharp.text.html.simpleparser;
using PDF = iTextSharp.text.pdf;

using System.Linq;
namespace Welbeza.ProcessManager
{
	public partial class ProcessManagerClass : WelbezaBase
	{
		#region PDF
		/// <summary>
		/// Draws a round, shaded marker at a point on the page and attaches the first comment's
		/// author, text and time to it as an anchor annotation.
		/// </summary>
		private void AddAnchorAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
		{
			// Convert.ToInt16 limits page numbers to 32767; a larger value throws
			// OverflowException, which this method does not catch.
			int pageno = Convert.ToInt16(o["PageNo"]);
			// The released page dictionary is read only for its size; its width and height go to
			// getBounds together with the raw rectangle.
			Rectangle size = PdfReader.GetPageSize(reader.GetPageNRelease(pageno));

			float x = size.Width;
			float y = size.Height;
			// Corners are passed as (x, y + height, x + width, y); for x=10, y=20, width=30,
			// height=40 that is (10, 60, 40, 20), and getBounds turns it into the rectangle that
			// is actually used.
			Rectangle rect2 = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));
			Rectangle rect = getBounds(stamper, pageno, x, y, rect2);
			PdfContentByte over = stamper.GetOverContent(pageno);
			// FromArgb unpacks one integer into alpha, red, green and blue; only the RGB parts
			// reach the PDF drawing calls below.
			System.Drawing.Color color = System.Drawing.Color.FromArgb(Convert.ToInt32(o["color"]));
			PdfAnchorAnnotation annotation = new PdfAnchorAnnotation(stamper.Writer);
			annotation.Rectangle = rect;
			annotation.Color = new BaseColor(color);
			// comments is indexed by the key 0, not by position, so the entry for the first
			// comment must be stored under the integer key 0. UnicodeBig writes the author as
			// UTF-16 so non-Latin names keep their characters.
			annotation.Put(PdfName.T, new PdfString(Convert.ToString((comments[0] as Hashtable)["authorName"]), "UnicodeBig"));
			annotation.Contents = Convert.ToString((comments[0] as Hashtable)["content"]);
			annotation.Open = true;
			// GMT is stripped so that only the offset remains for the zzzz specifier. A null
			// provider means the current culture's day and month names must match, or ParseExact
			// throws FormatException.
			string lastModified = Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");
            annotation.DateTime = DateTime.ParseExact(lastModified, "ddd MMM dd HH:mm:ss zzzz yyyy", null);
			// The template is 2 points larger than the marker so the halo fits. For width 20 and
			// height 20 the template is 22 by 22, the centre is (11, 11) and the radius is 10.
			// Only width sets the radius, so a taller-than-wide box still gets a circle.
			float minX = float.Parse(o["width"].ToString()) / 2f + 1f;
			float minY = float.Parse(o["height"].ToString()) / 2f + 1f;
			float radius = float.Parse(o["width"].ToString()) / 2f;
			PdfTemplate radialCircle = PdfTemplate.CreateTemplate(stamper.Writer, float.Parse(o["width"].ToString()) + 2f, float.Parse(o["height"].ToString()) + 2f);
			// The radial gradient runs from radius - 2 to radius + 1, light gray to white, which
			// gives a soft ring around the colored disc.
			PdfShadingPattern pattern = new PdfShadingPattern(PdfShading.SimpleRadial(stamper.Writer, minX, minY, radius - 2f, minX, minY, radius + 1f, BaseColor.LightGray, BaseColor.White));
            radialCircle.SetShadingFill(pattern);
            radialCircle.Circle(minX, minY, radius + 1f);
            radialCircle.Fill();
            // The second circle, one point smaller, is filled with the annotation color and
            // stroked in white on top of the gradient disc.
            radialCircle.SetRgbColorStroke(System.Drawing.Color.White.R, System.Drawing.Color.White.G, System.Drawing.Color.White.B);
            radialCircle.SetRgbColorFill(color.R, color.G, color.B);
            radialCircle.Circle(minX, minY, radius);
            radialCircle.FillStroke();
			// Setting the normal appearance makes viewers draw this circle instead of their
			// default anchor icon.
			annotation.SetAppearance(PdfAnnotation.AppearanceNormal, radialCircle);
            stamper.AddAnnotation(annotation, pageno);
			// AddComments gets the annotation already added plus the mapped rectangle, so replies
			// can be tied to it on the same page.
			AddComments(annotation, rect, comments, stamper, pageno);
		}


		/// <summary>
		/// Outlines an area with a one-point box in the annotation color and adds a rectangle
		/// annotation that carries the first comment.
		/// </summary>
		private void AddAreaAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
		{
			int pageno = Convert.ToInt16(o["PageNo"]);
			Rectangle size = PdfReader.GetPageSize(reader.GetPageNRelease(pageno));

			float x = size.Width;
			float y = size.Height;
			Rectangle rect2 = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));
            Rectangle rect = getBounds(stamper, pageno, x, y, rect2);
            PdfContentByte canvas = stamper.GetOverContent(pageno);
            System.Drawing.Color color = System.Drawing.Color.FromArgb(Convert.ToInt32(o["color"]));
            canvas.SetRgbColorStroke(color.R, color.G, color.B);
            // In iText the border flags sum to 15 for top, bottom, left and right, so all four
            // sides are drawn.
            rect.Border = 15;
            rect.BorderWidth = 1f;
            rect.BorderColor = new BaseColor(color);
            // The box is drawn into the page's over-content layer, separately from the annotation
            // object added below.
            canvas.Rectangle(rect);
            canvas.Stroke();

            PdfRectAnnotation annotation = new PdfRectAnnotation(stamper.Writer);
            annotation.Rectangle = rect;
            annotation.Color = new BaseColor(color);
            annotation.Put(PdfName.T, new PdfString(Convert.ToString((comments[0] as Hashtable)["authorName"]), "UnicodeBig"));
            annotation.Contents = Convert.ToString((comments[0] as Hashtable)["content"]);
            annotation.Open = true;
			// The same timestamp parsing as the anchor annotation applies, so the same format and
			// culture rules hold.
			string lastModified = Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");
            annotation.DateTime = DateTime.ParseExact(lastModified, "ddd MMM dd HH:mm:ss zzzz yyyy",null);
            stamper.AddAnnotation(annotation, pageno);
            AddComments(annotation, rect, comments, stamper, pageno);
        }


		/// <summary>
		/// Marks text spans as highlighted. It uses the overall box from o as the annotation
		/// rectangle and the entries in o["rectangles"] as the individual highlighted runs.
		/// </summary>
		private void AddHighlightAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
		{
			int pageno = Convert.ToInt16(o["PageNo"]);
			Rectangle size = PdfReader.GetPageSize(reader.GetPageNRelease(pageno));

			float x = size.Width;
			float y = size.Height;
			Rectangle rect2 = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));
			Rectangle rect = getBounds(stamper, pageno, x, y, rect2);
			ArrayList list = o["rectangles"] as ArrayList;
			PdfContentByte over = stamper.GetOverContent(pageno);
			System.Drawing.Color color = System.Drawing.Color.FromArgb(Convert.ToInt32(o["color"]));
			PDF.PdfArray array = new PDF.PdfArray();
            // A missing or empty rectangles list means no annotation and no comments are added,
            // although the page size and bounds have already been read.
            if (list != null && list.Count > 0)
            {
                PdfHighlightAnnotation annotation = new PdfHighlightAnnotation(stamper.Writer);
                annotation.Rectangle = rect;
                // The author name is written to both Subject and the T (title) entry.
                annotation.Subject = Convert.ToString((comments[0] as Hashtable)["authorName"]);
                annotation.Put(PdfName.T, new PdfString(Convert.ToString((comments[0] as Hashtable)["authorName"]), "UnicodeBig"));
                annotation.Contents = Convert.ToString((comments[0] as Hashtable)["content"]);
                annotation.Open = true;
                annotation.Color = new BaseColor(color);
                // Each entry must be a Hashtable with x, y, width and height; any other element
                // type makes the foreach cast throw.
                foreach (Hashtable hashtable in list)
                {
                    Rectangle rectangle3 = new Rectangle(float.Parse(hashtable["x"].ToString()), float.Parse(hashtable["y"].ToString()) + float.Parse(hashtable["height"].ToString()), float.Parse(hashtable["x"].ToString()) + float.Parse(hashtable["width"].ToString()), float.Parse(hashtable["y"].ToString()));
                    Rectangle rectangle4 = getBounds(stamper, pageno, x, y, rectangle3);
                    // Each run contributes eight numbers in QuadPoints order: top-left, top-right,
                    // bottom-left, bottom-right. A mapped box with left 10, bottom 20, right 40
                    // and top 60 yields 10, 60, 40, 60, 10, 20, 40, 20.
                    array.Add(new PdfNumber(rectangle4.GetLeft(0f)));
                    array.Add(new PdfNumber(rectangle4.GetTop(0f)));
                    array.Add(new PdfNumber(rectangle4.GetRight(0f)));
                    array.Add(new PdfNumber(rectangle4.GetTop(0f)));
                    array.Add(new PdfNumber(rectangle4.GetLeft(0f)));
                    array.Add(new PdfNumber(rectangle4.GetBottom(0f)));
                    array.Add(new PdfNumber(rectangle4.GetRight(0f)));
                    array.Add(new PdfNumber(rectangle4.GetBottom(0f)));
                }
                string lastModified = Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");
                annotation.DateTime = DateTime.ParseExact(lastModified, "ddd MMM dd HH:mm:ss zzzz yyyy", null);
                // QuadPoints holds all runs in one array, so a highlight spanning several lines is
                // still a single annotation.
                annotation.Put(PdfName.Quadpoints, array);
                stamper.AddAnnotation(annotation, pageno);
                AddComments(annotation, rect, comments, stamper, pageno);
            }
		}


		/// <summary>
		/// Builds a strikeout annotation the same way as the highlight: one bounding rectangle plus
		/// one quadrilateral per entry in o["rectangles"].
		/// </summary>
		private void AddStrikeoutAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
		{
			int pageno = Convert.ToInt16(o["PageNo"]);
			Rectangle size = PdfReader.GetPageSize(reader.GetPageNRelease(pageno));

			float x = size.Width;
			float y = size.Height;
			Rectangle rect2 = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));
			Rectangle rect = getBounds(stamper, pageno, x, y, rect2);
			ArrayList list = o["rectangles"] as ArrayList;
			PdfContentByte over = stamper.GetOverContent(pageno);
			System.Drawing.Color color = System.Drawing.Color.FromArgb(Convert.ToInt32(o["color"]));
			PDF.PdfArray array = new PDF.PdfArray();
            // As with the highlight, an empty or missing rectangles list leaves the page without a
            // strikeout.
            if (list != null && list.Count > 0)
            {
                PdfStrikeoutAnnotation annotation = new PdfStrikeoutAnnotation(stamper.Writer);
                annotation.Rectangle = rect;
                annotation.Subject = Convert.ToString((comments[0] as Hashtable)["authorName"]);
                annotation.Put(PdfName.T, new PdfString(Convert.ToString((comments[0] as Hashtable)["authorName"]), "UnicodeBig"));
                annotation.Contents = Convert.ToString((comments[0] as Hashtable)["content"]);
                annotation.Open = true;
                annotation.Color = new BaseColor(color);
                foreach (Hashtable hashtable in list)
                {
                    Rectangle rectangle3 = new Rectangle(float.Parse(hashtable["x"].ToString()), float.Parse(hashtable["y"].ToString()) + float.Parse(hashtable["height"].ToString()), float.Parse(hashtable["x"].ToString()) + float.Parse(hashtable["width"].ToString()), float.Parse(hashtable["y"].ToString()));
                    Rectangle rectangle4 = getBounds(stamper, pageno, x, y, rectangle3);
                    array.Add(new PdfNumber(rectangle4.GetLeft(0f)));
                    array.Add(new PdfNumber(rectangle4.GetTop(0f)));
                    array.Add(new PdfNumber(rectangle4.GetRight(0f)));
                    array.Add(new PdfNumber(rectangle4.GetTop(0f)));
                    array.Add(new PdfNumber(rectangle4.GetLeft(0f)));
                    array.Add(new PdfNumber(rectangle4.GetBottom(0f)));
                    array.Add(new PdfNumber(rectangle4.GetRight(0f)));
                    array.Add(new PdfNumber(rectangle4.GetBottom(0f)));
                }
                // The date is parsed after the quads are collected; a parse failure therefore
                // happens before anything is added to the stamper.
                string lastModified = Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");
                annotation.DateTime = DateTime.ParseExact(lastModified, "ddd MMM dd HH:mm:ss zzzz yyyy",null);
                annotation.Put(PdfName.Quadpoints, array);
                stamper.AddAnnotation(annotation, pageno);
                AddComments(annotation, rect, comments, stamper, pageno);
            }
		}

		#endregion
		#region WSDL Generation
		/// <summary>
		/// Creates a WSDL record by passing InputXML to CreateAndUpdateData in CREATEDATA mode.
		/// InputXML is passed by reference and may come back changed.
		/// </summary>
		public string CreateWSDL(ref string InputXML)
		{
			string retVal = null;
			ALEngineError AlError = null;

			try
			{
				ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Start CreateWSDL() function.");

				//DO ACTUAL DATAENTRY...
				retVal = CreateAndUpdateData(ref InputXML, "CREATEDATA", UserID, CurrentLanguage, TenantName);
				// A non-null result from CreateAndUpdateData is an error; it is nested inside a
				// CREATE_WSDL_FAILED entry. This path returns without calling ExceptionTracing,
				// which only the catch block does.
				if (retVal != null)
				{
					AlError = new ALEngineError();
					AlError.AppendError("CREATE_WSDL_FAILED", this.GetType().ToString(), "CreateWSDL()", null, retVal);
					retVal = AlError.ErrorCollectionXML;
					return retVal;
				}

				// retVal is null here, which callers treat as success.
				return retVal;
			}
			catch (Exception exception)
			{
				AlError = new ALEngineError();
				AlError.AppendError("CREATE_WSDL_FAILED", this.GetType().ToString(),"CreateWSDL()",exception,null);
				retVal = AlError.ErrorCollectionXML;
				ExceptionTracing.LogError(this.TenantName,retVal);
				return retVal;
			}
			finally
			{
				// The end-of-call log line is written on success, on error return and after an
				// exception alike.
				ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "End CreateWSDL() function.");
			}
		}

		/// <summary>
		/// Mirrors CreateWSDL, but uses UPDATEDATA mode and UPDATE_WSDL_FAILED as the error code.
		/// </summary>
		public string UpdateWSDL(ref string InputXML)
		{
			string retVal = null;
			ALEngineError AlError = null;

			try
			{
				ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Start UpdateWSDL() function.");

				//DO ACTUAL DATAENTRY...
				retVal = CreateAndUpdateData(ref InputXML, "UPDATEDATA", UserID, CurrentLanguage, TenantName);
				// Inner errors are wrapped but not traced; only thrown exceptions reach
				// ExceptionTracing.
				if (retVal != null)
				{
					AlError = new ALEngineError();
					AlError.AppendError("UPDATE_WSDL_FAILED", this.GetType().ToString(), "UpdateWSDL()", null, retVal);
					retVal = AlError.ErrorCollectionXML;
					return retVal;
				}

				return retVal;
			}
			catch (Exception exception)
			{
				AlError = new ALEngineError();
				AlError.AppendError("UPDATE_WSDL_FAILED", this.GetType().ToString(), "UpdateWSDL()", exception, null);
				retVal = AlError.ErrorCollectionXML;
				ExceptionTracing.LogError(this.TenantName, retVal);
				return retVal;
			}
			finally
			{
				ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "End UpdateWSDL() function.");
			}
		}

		/// <summary>
		/// Deletes the WSDL.
		/// </summary>
		/// <param name="WSDLID">The wsdl ID.</param>
		public string DeleteWSDL(UInt64 WSDLID)
		{
			string retVal = null;
			ALEngineError AlError = null;
			OperationQueue deleteOperationQueue = null;
			Operation deleteOperation;
			string deleteXML;
			OMInterface OMObject = null;

			try
			{
				ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Start DeleteWSDL() function.");

				//Create the Delete XML
				deleteOperationQueue = new OperationQueue(false);
				deleteOperation = new Operation("ENTITY", "DELETE");
				deleteOperation.AddParameter("ENTITYID", WSDLID.ToString());
				deleteOperation.AddParameter("ENTITYTYPENAME", "REGISTEREDWSDL");
				deleteOperationQueue.AddOperation(deleteOperation);
				deleteXML = deleteOperationQueue.Xml;

				OMObject = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
				// deleteXML is passed by reference to Execute; a null return means the delete
				// succeeded.
				retVal = OMObject.Execute(ref deleteXML);
				if (retVal != null)
				{
					// The object manager's error text is nested under DELETE_WSDL_FAILED before it
					// is returned.
					AlError = new ALEngineError();
					AlError.AppendError("DELETE_WSDL_FAILED", this.GetType().ToString(), "DeleteWSDL()", null, retVal);
					retVal = AlError.ErrorCollectionXML;
					return retVal;
				}

				return retVal;
			}
			catch (Exception exception)
			{
				AlError = new ALEngineError();
				AlError.AppendError("DELETE_WSDL_FAILED", this.GetType().ToString(), "DeleteWSDL()", exception, null);
				retVal = AlError.ErrorCollectionXML;
				ExceptionTracing.LogError(this.TenantName, retVal);
				return retVal;
			}
			finally
			{
				ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "End DeleteWSDL() function.");
			}
		}
		#endregion
		#region Workflow Auto Execution
		/// <summary>
		/// Reacts to an activity's status change. It propagates the change to a parent activity
		/// when this one is a subflow, starts successor activities, and completes the whole process
		/// when an end activity finishes. It returns null when nothing failed or nothing applied,
		/// otherwise error XML.
		/// </summary>
		public string ActivityStatusChanged(string str_ActivityID, string str_PrevStatus, string str_NewStatus, bool TransferData)
		{
			OMInterface OMObject = null;
			string searchXML = null;
			string operationStatus = null;
			string str_Result = null;
			XPathDocument xmlDocument = null;
			XPathNavigator xmlNavigator = null;
			XPathNavigator subFlowElement = null;
			bool boolResult = false;
			string str_ParentActivityID = null;
			string str_ParentActivityStatus = null;
			string str_ProcessID = null;
			bool IsEnd = false;
			bool IsProcessEnded = false;
			ALEngineError AlError = null;
			ALError objectManagerError = null;
			StringBuilder objBuildError = null;

			try
			{
				OMObject = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
				searchXML = getSearchXMLForActivity(str_ActivityID);
				// A non-null status from the search skips all handling and is returned as the
				// result.
				operationStatus = OMObject.GetHierarchialData(searchXML, ref str_Result);
				if (operationStatus == null)
				{
					xmlDocument = new XPathDocument(new StringReader(str_Result));
					xmlNavigator = xmlDocument.CreateNavigator();
					// If the result has no ACTIVITY element, no transition logic runs and null is
					// returned.
					xmlNavigator = xmlNavigator.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
					if (xmlNavigator != null)
					{
						// The WORKFLOWPROCESS node supplies the owning process ID here and is
						// later passed as the flow context to StartNextActivities,
						// UpdateSuccessors and CheckProcessFinishMode.
						subFlowElement = xmlNavigator.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
						if (subFlowElement != null)
						{
							str_ProcessID = subFlowElement.SelectSingleNode("WORKFLOWPROCESSID").Value;
						}

						// Status names are compared in upper case, so the caller's casing does not
						// matter; a null status throws and ends in the catch block.
						switch (str_PrevStatus.ToUpper())
						{
							case "NEW":
							case "DRAFT":
							case "SUBMISSION IN PROGRESS":
								switch (str_NewStatus.ToUpper())
								{
									case "ACTIVE":
									case "SUBMISSION IN PROGRESS":
										// When the activity is a subflow, its parent is moved to
										// the same new status. No successors are started on this
										// transition.
										boolResult = this.CheckWhetherSubflowActivity(xmlNavigator, out str_ParentActivityID, out str_ParentActivityStatus);
										if (boolResult)
										{
											operationStatus = this.ChangeProcessState(Convert.ToUInt64(str_ParentActivityID), str_NewStatus, true, TransferData);
										}
										break;
									case "CANCELLED":
										boolResult = this.CheckWhetherSubflowActivity(xmlNavigator, out str_ParentActivityID, out str_ParentActivityStatus);
										if (boolResult)
										{
											// The parent is cancelled only when it is not already
											// cancelled; an error from that call is returned as
											// is, without wrapping.
											if ((str_ParentActivityID != null) && (str_ParentActivityStatus.ToUpper() != "CANCELLED"))
											{
												operationStatus = this.ChangeProcessState(Convert.ToUInt64(str_ParentActivityID), "Cancelled", true, TransferData);
												if (operationStatus != null)
												{
													return operationStatus;
												}
											}
										}

										IsEnd = this.CheckEndActivity(xmlNavigator);
										// subFlowElement is dereferenced here without a null
										// check; if the WORKFLOWPROCESS node is absent, the
										// exception ends in the catch block.
										if ((IsEnd == false) && (subFlowElement.HasChildren))
										{
											operationStatus = this.StartNextActivities(Convert.ToUInt64(str_ActivityID), subFlowElement);
										}
										break;
								}
								break;
							case "ACTIVE":
								switch (str_NewStatus.ToUpper())
								{
									case "COMPLETED":
										boolResult = this.CheckWhetherSubflowActivity(xmlNavigator, out str_ParentActivityID, out str_ParentActivityStatus);
										// Successor updates and the timeline recalculation run
										// only for top-level activities; their return values are
										// ignored.
										if (!boolResult)
										{
											this.UpdateSuccessors(str_ActivityID, subFlowElement);
											this.CalculateTimeLineForCompletedActivity(str_ActivityID);
										}

										// A subflow completes its parent unless the parent is
										// already completed. Unlike the cancel path, a failure
										// here is wrapped as ACTIVITY_MODIFICATION_FAILED.
										if ((boolResult) && (str_ParentActivityID != null) && (str_ParentActivityStatus.ToUpper() != "COMPLETED"))
										{
											operationStatus = this.ChangeProcessState(Convert.ToUInt64(str_ParentActivityID), "Completed", true, TransferData);
											if (operationStatus != null)
											{
												AlError = new ALEngineError();
												AlError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, operationStatus);
												operationStatus = AlError.ErrorCollectionXML;
												return operationStatus;
											}
										}

										IsEnd = this.CheckEndActivity(xmlNavigator);
										if (IsEnd == false)
										{
											if (subFlowElement.HasChildren)
											{
												operationStatus = this.StartNextActivities(Convert.ToUInt64(str_ActivityID), subFlowElement);
											}
										}
										else
										{
											// An end activity completes the whole process only
											// when CheckProcessFinishMode allows it, using the
											// process ID read from WORKFLOWPROCESSID.
											IsProcessEnded=this.CheckProcessFinishMode(subFlowElement);
											if(IsProcessEnded)
											{
												operationStatus = this.ChangeProcessState(Convert.ToUInt64(str_ProcessID), "Completed", true, TransferData);
											}
										}
										break;
									case "CANCELLED":
										boolResult = this.CheckWhetherSubflowActivity(xmlNavigator, out str_ParentActivityID, out str_ParentActivityStatus);
										// Cancelling an active top-level activity updates
										// successors and the timeline just as completing it does.
										if (boolResult == false)
										{
											this.UpdateSuccessors(str_ActivityID, subFlowElement);
											this.CalculateTimeLineForCompletedActivity(str_ActivityID);
										}
										if ((boolResult) && (str_ParentActivityID != null) && (str_ParentActivityStatus.ToUpper() != "CANCELLED"))
										{
											operationStatus = this.ChangeProcessState(Convert.ToUInt64(str_ParentActivityID), "Cancelled", true, TransferData);
											if (operationStatus != null)
											{
												return operationStatus;
											}
										}

										IsEnd = CheckEndActivity(xmlNavigator);
										if ((IsEnd == false) && (subFlowElement.HasChildren))
										{
											operationStatus = this.StartNextActivities(Convert.ToUInt64(str_ActivityID), subFlowElement);
											// In this branch a failure to start successors returns
											// at once. In the other branches its status simply
											// becomes the method's result.
											if (operationStatus != null)
											{
												return operationStatus;
											}
										}
										break;
								}
								break;
						}
					}
				}

				// Any status pair not listed above falls through with no action and returns the
				// search status, which is null here.
				return operationStatus;
			}
			catch (Exception exception)
			{
				// The exception is reported as an ActivityFailed error with the activity ID as
				// context, logged, and returned as XML.
				objBuildError = new StringBuilder(10);
				objBuildError.Append("ActivityID = " + str_ActivityID);
				objectManagerError = new ALError(ErrorCodes.ActivityFailed, "Exception in Activity Status Change.", ErrorObjectType.Activity, "Entity", ErrorType.Other, exception, objBuildError.ToString());
				operationStatus = objectManagerError.Serialize();
				ExceptionTracing.LogError(this.TenantName, operationStatus);
				return operationStatus;
			}
		}

		/// <summary>
		/// Starts a process's first activity when the process goes from NEW, DRAFT or SUBMISSION IN
		/// PROGRESS to ACTIVE. Every other transition returns the search status unchanged.
		/// </summary>
		public string ProcessStatusChanged(string str_ProcessID, string str_PrevStatus, string str_NewStatus)
		{
			string str_Result = null;
			string searchXML = null;
			string operationStatus = null;
			OMInterface OMObject = null;
			XPathDocument xmlDocument = null;
			XPathNavigator xmlNavigator = null;
			XPathNavigator subFlowElement = null;
			string startActivityID = null;
			bool boolResult = false;
			bool IsStart = false;
			ALError objectManagerError = null;
			StringBuilder objBuildError = null;
			string startActivityMode = null;

			try
			{
				searchXML = this.getSearchXMLforProcessStatusChanged(str_ProcessID);
				OMObject = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
				operationStatus = OMObject.GetHierarchialData(searchXML, ref str_Result);
				if (operationStatus == null)
				{
					xmlDocument = new XPathDocument(new StringReader(str_Result));
					xmlNavigator = xmlDocument.CreateNavigator();
					xmlNavigator = xmlNavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
					if (xmlNavigator != null)
					{
						switch (str_PrevStatus.ToUpper())
						{
							case "NEW":
							case "DRAFT":
							case "SUBMISSION IN PROGRESS":
								switch (str_NewStatus.ToUpper())
								{
									case "ACTIVE":
										// GetStartActivity fills subFlowElement with the start
										// activity node by reference; its return value says
										// whether one was found.
										IsStart = this.GetStartActivity(xmlNavigator, ref subFlowElement);
										if (IsStart)
										{
											// The start activity is activated only when
											// CheckActivityStartMode returns true. str_NewStatus
											// is passed on with its original casing.
											boolResult = this.CheckActivityStartMode(subFlowElement, out startActivityMode);
											if (boolResult)
											{
												startActivityID = subFlowElement.SelectSingleNode("ACTIVITYID").Value;
												operationStatus = this.ChangeActivityState(Convert.ToUInt64(startActivityID), str_NewStatus, true, false);
											}
										}
										break;
								}
								break;
						}
					}
				}
				// Null means either success or that no action applied; a failed search returns its
				// error here.
				return operationStatus;
			}
			catch (Exception exception)
			{
				objBuildError = new StringBuilder(10);
				objBuildError.Append("ProcessID = " + str_ProcessID);
				// Exceptions are reported as WorkflowFailed with the process ID as context.
				objectManagerError = new ALError(ErrorCodes.WorkflowFailed, "Exception in Process Status Change.", ErrorObjectType.Process, "Entity", ErrorType.Other, exception, objBuildError.ToString());
				operationStatus = objectManagerError.Serialize();
				ExceptionTracing.LogError(this.TenantName, operationStatus);
				return operationStatus;
			}
		}

		#endregion

		/// <summary>
		/// Recalculates the process timeline after an activity finishes. It gathers the process's
		/// activity list, numbers their levels, and runs CalculateTimeLine_Ex from the earliest
		/// possible start date.
		/// </summary>
		public string CalculateTimeLineForCompletedActivity(string str_ActivityID)
		{
			List<ActivityInfo> actInfList = null;
			ActivityInfo actInf = null;
			string processID = null;
			string retVal = null;
			DateTime startDate;
			DateTime endDate;
			string processDuration = null;
			string timeLineXml = null;
			ALError objectManagerError = null;
			StringBuilder objBuildError = null;
			try
			{
				#region Execute Progress Calculation
				// processID comes back as an out value; when it is null, no calculation runs and
				// null is returned.
				actInfList = getActivityInfoListforProcess(str_ActivityID, out processID);
				// DateTime(1, 1, 1) equals DateTime.MinValue and is passed as the start date.
				startDate = new DateTime(1, 1, 1);
				if (actInfList.Count > 0)
				{
					for (int i = 0; i < actInfList.Count; i++)
					{
						// Levels are 1-based strings in list order; three activities get "1", "2"
						// and "3".
						actInfList[i].LevelID = (i + 1).ToString();
					}
				}
				else
				{
					// An empty list is seeded with the given activity at level "1" so the
					// calculation still has an entry.
					actInf = new ActivityInfo(str_ActivityID, "1");
					actInfList.Add(actInf);
				}

				if (processID != null)
					retVal = CalculateTimeLine_Ex(processID, startDate, actInfList,true,null, out timeLineXml, out processDuration, out endDate);
				#endregion 
				return retVal;
			}
			catch (Exception exception)
			{
				objBuildError = new StringBuilder(10);
				objBuildError.Append("ActivityID = " + str_ActivityID);
				// Exceptions become an ActivityFailed error that names the activity ID.
				objectManagerError = new ALError(ErrorCodes.ActivityFailed, "Exception in CalculateTimeLineForCompletedActivity.", ErrorObjectType.Activity, "Entity", ErrorType.Other, exception, objBuildError.ToString());
				retVal = objectManagerError.Serialize();
				ExceptionTracing.LogError(this.TenantName, retVal);
				return retVal;
			}
		}

        /// <param name="xmlNode_ObjectXml"> XML must have type and id of object being checked for being used. </param>
		public string IsObjectReferenced(ref System.Xml.XmlNode xmlNode_ObjectXml)
		{
			// Marks each OBJECT child of the given XML with an IsReferenced attribute, showing
			// whether any package definition refers to it. The caller's node is changed in place.
			string retVal;
			string packageDefinitionXML = null;
			XPathDocument xPathDocument;
			XmlNodeList nodes; //nodes to be checked for being referenced.
			ALError objectManagerError = null;
			StringBuilder objBuildError = null;
			string sError = null;

			try
			{
				#region get all packageDefintionXMLs
				// All package definitions are loaded into one document; a failed load returns its
				// error before any node is marked.
				retVal = GetPackageDefinitionList(true, out packageDefinitionXML);
				if (retVal != null)
					return retVal;

				xPathDocument = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(packageDefinitionXML));
				#endregion
				
				#region Check if the objects (type) are being used in process or not.
				nodes = xmlNode_ObjectXml.SelectNodes("OBJECT");
				
				foreach (XmlNode node in nodes)
				{
					// A missing TYPE or ID child throws and ends in the catch block. Types other
					// than PROCESS and PACKAGEDEFINITION get no attribute.
					switch(node.SelectSingleNode("TYPE").InnerText)
					{
						case "PROCESS":
							// The ID is placed inside single quotes in the XPath expression, so an
							// ID that contains a quote gives an invalid expression and an error
							// result. A match anywhere in the document counts, at any depth.
							if(xPathDocument.CreateNavigator().Select("descendant::PROCESSREFID[text()='" + node.SelectSingleNode("ID").InnerText + "']").Count >=1)
								((XmlElement) node).SetAttribute("IsReferenced", "True" );
							else
								((XmlElement) node).SetAttribute("IsReferenced","False");
							break;
						case "PACKAGEDEFINITION":
							// Package definitions are matched on PACKAGEREFID text in the same way
							// as processes are matched on PROCESSREFID.
							if( xPathDocument.CreateNavigator().Select("descendant::PACKAGEREFID[text()='" + node.SelectSingleNode("ID").InnerText + "']").Count >=1)
								((XmlElement) node).SetAttribute("IsReferenced", "True" );
							else
								((XmlElement) node).SetAttribute("IsReferenced","False");
							break;
					}
				}

				// Null signals success; the results are only in the attributes added to the input
				// nodes.
				return null; //success
				#endregion
			}
			catch (Exception exception)
			{
				objBuildError = new StringBuilder(10);
				// The whole input XML is included in the error context so the failing object can
				// be found.
				objBuildError.Append("Object XML = " + xmlNode_ObjectXml.OuterXml);
				objectManagerError = new ALError(ErrorCodes.GeneralProcessEx, "Exception in IsObjectRefenced.", ErrorObjectType.Process, "Entity", ErrorType.Other, exception, objBuildError.ToString());
				sError = objectManagerError.Serialize();
				ExceptionTracing.LogError(this.TenantName, sError);
				return sError;
			}
		}
		
	}
}
