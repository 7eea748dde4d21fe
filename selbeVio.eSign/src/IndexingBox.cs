/*
 * Collects index values for the form attributes of every page in a document package: it first
 * fills what it can on its own, then asks the user for the rest one attribute at a time. At
 * construction, barcode reads, query-string parameters and %name% wildcards in text defaults are
 * validated and written into the attributes. When the form is shown, PromptForValues walks the
 * pages in key order and each page's attributes in the application's sequence order, stopping at
 * the first BarcodeValue or TextValue attribute that has no value. The position it finds is kept
 * in mCurrentPageIndex, mCurrentAttributeSequence and mCurrentAttributeIndex, and the button
 * handlers read these to know which attribute the text box edits. Each accepted value moves the
 * sequence on by one and prompts again; when none remain, DialogResult is set to OK.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using selbeVio.Common.BarcodeAnalysis;
using selbeVio.Common.BarcodeProcessing;
using selbeVio.Common.FormLibrary;
using selbeVio.Common.FormLibrary.Enumerations;
using selbeVio.Common.FormLibrary.Models;
using selbeVio.Common.ImageProcessing;
using Microsoft.VisualBasic;

namespace selbeVio.eSign
{
	public partial class IndexingBox
	{
		/// <summary>
		/// The package's attributes are filled automatically here, before the form is shown, so the
		/// Shown handler and NeedToPrompt already see those values.
		/// </summary>
		public IndexingBox(Package documentPackage)
		{
			InitializeComponent();
			mPackage = documentPackage;
			SetKnownAttributes();
		}

		/// <summary>
		/// True while at least one unfilled BarcodeValue or TextValue attribute lies at or after
		/// the current prompt position.
		/// </summary>
		public bool NeedToPrompt
		{
			get
			{
				return (RemainingPromptValues(false) != 0);
			}
		}

		/// <summary>
		/// Counts the unfilled BarcodeValue or TextValue attributes from the current position to
		/// the end of the package. With excludeCurrrent set, every attribute whose id matches the
		/// current one is left out of the count. Those are the ones ApplyToAll would fill, so a
		/// result of 0 means the package would be complete once the current value is applied to
		/// all.
		/// </summary>
		public int RemainingPromptValues(bool excludeCurrrent = false)
		{
			int remainingPromptValues = 0;
			int SequenceNumber = mCurrentAttributeSequence;
			FormAttributeModel ExcludeAttribute = null;

			// get the currently prompted for attribute

			if (excludeCurrrent && mPackage.Pages.Keys.Contains(mCurrentPageIndex) && mCurrentAttributeIndex <= mPackage.Pages[mCurrentPageIndex].Form.attributes.Count - 1)
			{
				ExcludeAttribute = mPackage.Pages[mCurrentPageIndex].Form.attributes[mCurrentAttributeIndex];
			}

			// Loops through finding the total number of attributes that don't have values
			for (int pageNum = mCurrentPageIndex; pageNum <= mPackage.Pages.Count; pageNum++)
			{
				var page = mPackage.Pages[pageNum];

				if (page.Form != null)
				{
					SortedList<int, int> AttributeSequences = GetAttributeSequenceForApplication(page.Form.applicationId);

					if (AttributeSequences.Count > 0)
					{
						// Sequence numbers are stepped one at a time up to the highest one, and
						// gaps are skipped by ContainsKey. For sequences {1, 3}, the loop checks
						// 1, 2 (absent) and 3.
						while (SequenceNumber <= AttributeSequences.Last().Key)
						{
							if (AttributeSequences.ContainsKey(SequenceNumber))
							{
								FormAttributeModel attribute = page.Form.attributes.FirstOrDefault(a => a.id == AttributeSequences[SequenceNumber]);

								if (attribute != null)
								{
									if (excludeCurrrent && ExcludeAttribute != null)
									{
										if (attribute.id != ExcludeAttribute.id && (((attribute.dataSource == DataSource.BarcodeValue) && string.IsNullOrEmpty(attribute.dataValue)) || ((attribute.dataSource == DataSource.TextValue) && string.IsNullOrEmpty(attribute.dataValue))))
										{
											remainingPromptValues += 1;
										}
									}
									else if ((((attribute.dataSource == DataSource.BarcodeValue) && string.IsNullOrEmpty(attribute.dataValue)) || ((attribute.dataSource == DataSource.TextValue) && string.IsNullOrEmpty(attribute.dataValue))))
									{
										remainingPromptValues += 1;
									}
								}
							}

							SequenceNumber += 1;
						}
					}
				}

				// Only the first page starts part-way, at mCurrentAttributeSequence; each later
				// page is scanned from sequence 1.
				SequenceNumber = 1;
			}

			return remainingPromptValues;
		}

		public void IndexingBox_Shown(object sender, EventArgs e)
		{
			// If nothing is left to ask for, every attribute of every page is passed through
			// SetUIControls in turn, which leaves the last one displayed, and then the completion
			// message is shown.
			if (RemainingPromptValues() > 0)
			{
				PromptForValues();
			}
			else
			{
				// auto indexing complete
				foreach (Page page in mPackage.Pages.Values)
				{
					if (page.Form != null)
					{
						foreach (FormAttributeModel attribute in page.Form.attributes)
						{
							SetUIControls(page.Form.name, attribute);
						}
					}
				}

				MessageBox.Show(this, "Indexing is complete", "Package Indexing", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// The first pass fills each page's own attributes in this order: barcodes, then
		/// query-string parameters (which overwrite a barcode value when valid), then wildcard
		/// expansion of text values. Along the way it gathers every barcode value by attribute id
		/// across the whole package.
		/// </summary>
		private void SetKnownAttributes()
		{
			NameValueCollection BarcodeValues = new NameValueCollection();
			StringCollection TextValues = new StringCollection();

			foreach (Page page in mPackage.Pages.Values)
			{
				if (page.Form != null)
				{
					SetPageBarcodeAttributes(page, BarcodeValues);
					SetValuesFromQueryStringParams(page);
					SetTextValues(page);
				}
			}

			// The second pass gives smart-form attributes every valid barcode value found anywhere
			// in the package under the same id, not only those from their own page.
			foreach (Page page in mPackage.Pages.Values)
			{
				FormModel form = page.Form;

				if (form?.smartForm != null)
				{
					foreach (FormAttributeModel attribute in form.attributes)
					{
						// The NameValueCollection indexer returns null when the id key was never
						// added, so only ids that some barcode supplied are handled.
						if (BarcodeValues[attribute.id.ToString()] != null)
						{
							TextValues.AddRange(BarcodeValues.GetValues(attribute.id.ToString()).Where(value => ValidateAttribute(attribute, value)).ToArray());
							AttributeHelper.AddValues(attribute, TextValues);
							// The collection is reused for each attribute, so it is cleared after
							// AddValues has taken its values.
							TextValues.Clear();
						}
					}
				}
			}
		}

		/// <summary>
		/// For each barcode read on the page, it finds the matching barcode format by encoding and
		/// value, and then extracts attribute values with it. Each value is written to the page
		/// attribute with that id; if the form has no such attribute, a new Text attribute is
		/// added. Every distinct value is also recorded in barcodeValues for the second pass of
		/// SetKnownAttributes.
		/// </summary>
		private void SetPageBarcodeAttributes(Page currentPage, NameValueCollection barcodeValues)
		{
			Log.WriteEntry(2, string.Format("Setting barcode attributes for page {0}", currentPage.FilePageIndex));

			if (currentPage.Barcodes == null || currentPage.Barcodes.Count == 0)
			{
				Log.WriteEntry(3, "No barcodes found");
				return;
			}

			Dictionary<int, object> FormBarcodeValues = new Dictionary<int, object>();
			var barcodeAnalyzer = new BarcodeAnalyzer();

			Log.WriteEntry(3, string.Format("Found {0} barcodes", currentPage.Barcodes.Count));

			foreach (ReadResultModel readResult in currentPage.Barcodes)
			{
				string barcode = readResult.value;
				Log.WriteEntry(99, "Getting barcode formats for barcode " + barcode);

				var barcodeFormat = barcodeAnalyzer.GetBarcodeFormatFromBarcode(ServerTools.AllData.barcodeFormats, (int)readResult.encoding, barcode);

				if (barcodeFormat == null)
				{
					Log.WriteEntry(3, "No barcode formats for barcode found");
				}
				else
				{
					if (barcodeFormat.isCoverPage)
					{
						Log.WriteEntry(3, "Setting flag to exclude coverpage from archive");
						// A barcode that matches a cover-page format marks the whole form as not
						// to be archived.
						currentPage.Form.archive = false;
					}

					Log.WriteEntry(3, "Getting attribute values from barcode");
					barcodeAnalyzer.GetAttributesFromBarcode(barcodeFormat.attributes, barcode, FormBarcodeValues);

					Log.WriteEntry(3, string.Format("{0} attributes found", FormBarcodeValues.Count));

					Log.WriteEntry(3, "Creating page attributes");

					foreach (KeyValuePair<int, object> AttributeEntry in FormBarcodeValues)
					{
						Log.WriteEntry(3, string.Format("Current attribute ID: {0}", AttributeEntry.Key));
						var AttributeID = AttributeEntry.Key;
						var AttributeValue = AttributeEntry.Value.ToString();

						// Records the value only if this id has no values yet or does not already
						// hold this exact value, so repeated reads of the same barcode add no
						// duplicates.
						if (barcodeValues[AttributeID.ToString()] == null || !barcodeValues.GetValues(AttributeID.ToString()).Contains(AttributeValue))
						{
							barcodeValues.Add(AttributeID.ToString(), AttributeValue);
						}

						FormAttributeModel attribute = currentPage.Form.attributes.FirstOrDefault(a => a.id == AttributeID);

						if (attribute != null)
						{
							SetBarcodeValue(attribute, AttributeValue);
						}
						else
						{
							Log.WriteEntry(3, "Creating new attribute from barcode format");
							// The new attribute takes its display name, column name, length, scale
							// and multi-value flag from the application's attribute definition
							// when one exists. It is added to the form only if the value passes
							// validation against those settings.
							var application = ServerTools.AllData.applications.FirstOrDefault(app => app.id == currentPage.Form.applicationId);
							ApplicationAttributeModel appAttribute = application?.attributes.FirstOrDefault(aa => aa.id == AttributeEntry.Key);

							var newAttribute = new FormAttributeModel
							{
								id = AttributeID,
								dataValue = AttributeValue,
								dataType = AttributeDataType.Text,
								dataSource = DataSource.TextValue,
								required = false
							};

							if (appAttribute != null)
							{
								newAttribute.displayName = appAttribute.name;
								newAttribute.columnName = appAttribute.internalName;
								newAttribute.dataLength = appAttribute.dataLength;
								newAttribute.dataScale = appAttribute.dataScale;
								newAttribute.multiValue = appAttribute.multiValue;
							}
							
							if (SetBarcodeValue(newAttribute, AttributeValue))
							{
								currentPage.Form.attributes.Add(newAttribute);
							}
						}
					}
				}

				// FormBarcodeValues is shared across iterations, so it is emptied before the next
				// barcode fills it.
				FormBarcodeValues.Clear();
			}
		}

		/// <summary>
		/// Stores the value and returns true only when ValidateAttribute accepts it; otherwise it
		/// leaves the attribute unchanged and logs the rejected value.
		/// </summary>
		private bool SetBarcodeValue(FormAttributeModel attribute, string value)
		{
			if (ValidateAttribute(attribute, value))
			{
				attribute.dataValue = value;
				return true;
			}

			Log.WriteEntry(3, "Attribute " + attribute.displayName + " barcode value wasn't set because it is not valid. Value: " + value);
			return false;
		}

		/// <summary>
		/// Matches each attribute's column name, in lower case, against the query-string parameter
		/// keys. A parameter that yields at most one value from GetMultiValues is expanded and
		/// stored whole. Otherwise each part is expanded and validated on its own, and only the
		/// valid parts are passed to AddValues.
		/// </summary>
		private void SetValuesFromQueryStringParams(Page currentPage)
		{
			string AttributeValue = "";
			string[] MultiValues = null;
			StringCollection Attributes = null; // for multivalue indexes

			foreach (FormAttributeModel attribute in currentPage.Form.attributes)
			{
				if (EsignEnvironment.AttributeQueryStringParams.ContainsKey(attribute.columnName.ToLower()))
				{
					MultiValues = AttributeHelper.GetMultiValues(EsignEnvironment.AttributeQueryStringParams[attribute.columnName.ToLower()]);

					if (MultiValues.Length <= 1)
					{
						AttributeValue = ConvertWildcard(EsignEnvironment.AttributeQueryStringParams[attribute.columnName.ToLower()]);
						if (ValidateAttribute(attribute, AttributeValue))
						{
							attribute.dataValue = AttributeValue;
						}
						else
						{
							Log.WriteEntry(3, "Attribute " + attribute.displayName + " querystring value wasn't set because it is not valid. Value: " + AttributeValue);
						}
					}
					else
					{
						Attributes = new StringCollection();
						foreach (string value in MultiValues)
						{
							AttributeValue = ConvertWildcard(value);
							if (ValidateAttribute(attribute, AttributeValue))
							{
								Attributes.Add(AttributeValue);
							}
							else
							{
								Log.WriteEntry(3, "Attribute " + attribute.displayName + " querystring value wasn't set because it is not valid. Value: " + AttributeValue);
							}
						}
						AttributeHelper.AddValues(attribute, Attributes);
					}

					// An optional attribute still empty after this is switched to NullSource. That
					// takes it out of the BarcodeValue/TextValue test used by the prompt logic, so
					// the user is never asked for it.
					if (string.IsNullOrEmpty(attribute.dataValue) && !attribute.required)
					{
						attribute.dataSource = DataSource.NullSource;
					}
				}
			}
		}

		/// <summary>
		/// Expands wildcards in TextValue attributes' values. The stored value is replaced only
		/// when the expanded text validates; an empty value passes and stays as it was.
		/// </summary>
		private void SetTextValues(Page currentPage)
		{
			string AttributeValue = "";

			foreach (FormAttributeModel attribute in currentPage.Form.attributes)
			{
				if (attribute.dataSource == DataSource.TextValue)
				{
					AttributeValue = ConvertWildcard(attribute.dataValue);
					if (ValidateAttribute(attribute, AttributeValue))
					{
						attribute.dataValue = AttributeValue;
					}
					else
					{
						Log.WriteEntry(3, "Attribute " + attribute.displayName + " text value wasn't set because it is not valid. Value: " + AttributeValue);
					}
				}
			}
		}

		/// <summary>
		/// Copies the source attribute's current dataValue to every attribute with the same id on
		/// any page, earlier pages included, but only where the target is still an unfilled
		/// BarcodeValue or TextValue attribute.
		/// </summary>
		private void ApplyToAll(FormAttributeModel sourceAttribute)
		{
			foreach (Page page in mPackage.Pages.Values)
			{
				if (page.Form != null)
				{
					foreach (FormAttributeModel targetAttribute in page.Form.attributes)
					{
						if (targetAttribute.id == sourceAttribute.id && ((targetAttribute.dataSource == DataSource.BarcodeValue) && string.IsNullOrEmpty(targetAttribute.dataValue) || ((targetAttribute.dataSource == DataSource.TextValue) && string.IsNullOrEmpty(targetAttribute.dataValue))))
						{
							targetAttribute.dataValue = sourceAttribute.dataValue;
						}
					}
				}
			}
		}


		/// <summary>
		/// Searches from the current page and sequence for the next unfilled attribute. When it
		/// finds one, it records its page, sequence and list index and shows it in the controls.
		/// </summary>
		private void PromptForValues()
		{
			bool foundAttributeToPrompt = false;

			for (int pageIndex = mCurrentPageIndex; pageIndex <= mPackage.Pages.Count; pageIndex++)
			{
				Page currentPage = mPackage.Pages[pageIndex];

				if (currentPage.Form != null)
				{
					SortedList<int, int> AttributeSequences = GetAttributeSequenceForApplication(currentPage.Form.applicationId);

					if (AttributeSequences.Count > 0)
					{
						int sequenceNumber;
						for (sequenceNumber = mCurrentAttributeSequence; sequenceNumber <= AttributeSequences.Last().Key; sequenceNumber++)
						{
							if (AttributeSequences.ContainsKey(sequenceNumber))
							{
								FormAttributeModel attribute = currentPage.Form.attributes.FirstOrDefault(a => a.id == AttributeSequences[sequenceNumber]);

								if (attribute != null && ((attribute.dataSource == DataSource.BarcodeValue) && string.IsNullOrEmpty(attribute.dataValue) || ((attribute.dataSource == DataSource.TextValue) && string.IsNullOrEmpty(attribute.dataValue))))
								{
									mCurrentPageIndex = pageIndex;
									mCurrentAttributeSequence = sequenceNumber;
									mCurrentAttributeIndex = currentPage.Form.attributes.IndexOf(attribute);

									SetUIControls(currentPage.Form.name, attribute);
									foundAttributeToPrompt = true;
									break;
								}
							}
						}
						// When an attribute was found, this also leaves the page loop, skipping
						// the reset below so the stored position stays intact.
						if (foundAttributeToPrompt)
						{
							break;
						}
					}
				}

				// Each page searched without a match resets the position so the next page starts
				// at its first sequence.
				mCurrentAttributeIndex = 0;
				mCurrentAttributeSequence = 1;
			}
		}

		/// <summary>
		/// Shows one attribute: the window title carries the form's name, the text box is prefilled
		/// with the last value the package holds for this column, and the hint label reflects type
		/// and requirement.
		/// </summary>
		private void SetUIControls(string formDescription, FormAttributeModel attribute)
		{
			Text = "Indexing - " + formDescription;
			AttributeDescriptionLabel.Text = "Enter the " + attribute.displayName;

			MultiValueListBox.Items.Clear();

			StringCollection attributeValues = mPackage.GetAttributeValues(attribute.columnName);
			if (attributeValues.Count > 0)
			{
				AttributeValueTextBox.Text = attributeValues[attributeValues.Count - 1];
			}
			else
			{
				AttributeValueTextBox.Text = string.Empty;
			}
			attributeValues.Clear();

			AttributeValueTextBox.Focus();

			// Unchecking here may raise CheckedChanged and set the button text, but the text is
			// set again at the end of this method, so the final label always comes from the
			// remaining count.
			ApplyToAllCheckBox.Checked = false;

			AttributeDataTypeLabel.ForeColor = Color.RoyalBlue;

			if (attribute.dataType == AttributeDataType.Text)
			{
				if (attribute.required)
				{
					AttributeDataTypeLabel.Visible = true;
					AttributeDataTypeLabel.Text = "Required.";
				}
				else
				{
					AttributeDataTypeLabel.Visible = false;
				}
			}
			else
			{
				if (attribute.required)
				{
					AttributeDataTypeLabel.Text = "Required.  " + GetDataTypeDescription(attribute);
				}
				else
				{
					AttributeDataTypeLabel.Text = GetDataTypeDescription(attribute);
				}
				AttributeDataTypeLabel.Visible = true;
			}

			if (attribute.multiValue)
			{
				MultiValuePanel.Visible = true;
				// The window grows to 284 pixels tall to show the multi-value panel and shrinks to
				// 174 when the panel is hidden.
				this.Size = new Size(455, 284);
			}
			else
			{
				MultiValuePanel.Visible = false;
				this.Size = new Size(455, 174);
			}

			// When exactly one prompt remains, it is this one, so the button reads Finish and
			// applying to all has nothing left to reach.
			if (RemainingPromptValues() == 1)
			{
				AttributeOKButton.Text = "Finish";
				ApplyToAllCheckBox.Visible = false;
			}
			else
			{
				AttributeOKButton.Text = "Next";
				ApplyToAllCheckBox.Visible = true;
			}
		}

		/// <summary>
		/// Converts a string to include replacement values for wildcards (e.g. "%WINDB4TOOL%" to "c:\\program files\windb4tool")
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private string ConvertWildcard(string value)
		{
			string WildText = "";
			string EnvironmentVariable = "";
			string ConvertedText = value;
			// The pattern needs a % sign, one non-% character, at least one word character and one
			// or more closing % signs, so a token needs at least two characters between the signs.
			// For example, "%AB%" matches but "%X%" does not.
			Regex r = new Regex(@"\%[^\%]\w+\%+", RegexOptions.Singleline);

			Match m = null;

			// Null or empty input is returned as it is.
			if (!string.IsNullOrEmpty(value))
			{
				m = r.Match(ConvertedText);
				while (m.Success)
				{
					WildText = m.Groups[0].Value;

					if (WildText.ToLower() == "%date%")
					{
						ConvertedText = ConvertedText.Replace(WildText, DateTime.Now.ToShortDateString());
					}
					else if (WildText.ToLower() == "%datetime%")
					{
						ConvertedText = ConvertedText.Replace(WildText, DateTime.Now.ToString());
					}
					else
					{
						// Any other token has all its % signs removed and is upper-cased to name
						// an environment variable. When the variable is unset,
						// GetEnvironmentVariable returns null and Replace then removes the token.
						EnvironmentVariable = WildText.Replace("%", "").ToUpper();
						ConvertedText = ConvertedText.Replace(WildText, Environment.GetEnvironmentVariable(EnvironmentVariable));
					}
					m = m.NextMatch();
				}
			}

			return ConvertedText;
		}

		/// <summary>
		/// Maps each application attribute's sequence number to its id, in ascending sequence
		/// order. The list is empty for an unknown application, and two attributes with the same
		/// sequence would make SortedList.Add throw.
		/// </summary>
		private SortedList<int, int> GetAttributeSequenceForApplication(long applicationID)
		{
			SortedList<int, int> sortedList = new SortedList<int, int>();
			ApplicationModel application = ServerTools.AllData.applications.FirstOrDefault(app => app.id == applicationID);

			if (application != null)
			{
				foreach (var attribute in application.attributes)
				{
					sortedList.Add(attribute.sequence, attribute.id);
				}
			}

			return sortedList;
		}

		private void ClearError(Control errorControl)
		{
			HelpErrorProvider.SetError(errorControl, "");
		}

		/// <summary>
		/// Returns true after showing the first problem found, in this order: a required value is
		/// empty, the text does not parse as the data type, the text is too long, the numeric
		/// length is exceeded, the numeric scale is exceeded. An empty optional value is accepted.
		/// Currency and DateTime values get no length check here.
		/// </summary>
		private bool ShowValidationError(Control errorControl, FormAttributeModel attribute, string value)
		{
			if (attribute.required && string.IsNullOrEmpty(value))
			{
				ShowRequiredError(errorControl, attribute);
				return true;
			}
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			if (!ValidateDataType(attribute.dataType, value))
			{
				ShowDataTypeError(errorControl, attribute);
				return true;
			}
			if (attribute.dataType == AttributeDataType.Text)
			{
				if (value.Length > attribute.dataLength)
				{
					ShowDataLengthError(errorControl, attribute);
					return true;
				}
			}
			else if (attribute.dataType == AttributeDataType.Numeric)
			{
				if (!ValidateNumericLength(value, attribute.dataLength))
				{
					ShowDataLengthError(errorControl, attribute);
					return true;
				}

				if (!ValidateNumericScale(value, attribute.dataScale))
				{
					ShowDataScaleError(errorControl, attribute);
					return true;
				}
			}

			return false;
		}

		private void ShowRequiredError(Control errorControl, FormAttributeModel attribute)
		{
			string ErrorMessage = attribute.displayName + " requires a value.  Enter a value to continue.";
			HelpErrorProvider.SetError(errorControl, ErrorMessage);
			AttributeDataTypeLabel.Visible = true;
			AttributeDataTypeLabel.Text = ErrorMessage;
			AttributeDataTypeLabel.ForeColor = Color.Red;
		}

		private void ShowDataTypeError(Control errorControl, FormAttributeModel attribute)
		{
			string ErrorMessage = AttributeValueTextBox.Text + " is not a valid value." + Environment.NewLine + GetDataTypeDescription(attribute);
			HelpErrorProvider.SetError(errorControl, ErrorMessage);
			AttributeDataTypeLabel.Visible = true;
			AttributeDataTypeLabel.Text = ErrorMessage;
			AttributeDataTypeLabel.ForeColor = Color.Red;
		}

		private void ShowDataLengthError(Control errorControl, FormAttributeModel attribute)
		{
			string ErrorMessage = string.Format("{0} exceeds the maximum length of {1}", AttributeValueTextBox.Text, attribute.dataLength);
			HelpErrorProvider.SetError(errorControl, ErrorMessage);
			AttributeDataTypeLabel.Visible = true;
			AttributeDataTypeLabel.Text = ErrorMessage;
			AttributeDataTypeLabel.ForeColor = Color.Red;
		}

		private void ShowDataScaleError(Control errorControl, FormAttributeModel attribute)
		{
			string ErrorMessage = string.Format("{0} exceeds the maximum scale of {1} (digits to the right of the decimal)", AttributeValueTextBox.Text, attribute.dataScale);
			HelpErrorProvider.SetError(errorControl, ErrorMessage);
			AttributeDataTypeLabel.Visible = true;
			AttributeDataTypeLabel.Text = ErrorMessage;
			AttributeDataTypeLabel.ForeColor = Color.Red;
		}

		/// <summary>
		/// Used for values set without the user. An empty value always passes here because the
		/// required flag is checked only in the interactive path, ShowValidationError.
		/// </summary>
		private bool ValidateAttribute(FormAttributeModel attribute, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return true;
			}
			else if (ValidateDataType(attribute.dataType, value) && ValidateDataValue(attribute, value))
			{
				return true;
			}

			return false;
		}

		private bool ValidateDataType(AttributeDataType attributeDataType, string value)
		{
			decimal decimalResult;
			switch (attributeDataType)
			{
				case AttributeDataType.Currency:
					// Currency parsing uses the current culture's currency style, so a symbol and
					// group separators are accepted; Numeric uses the default decimal parse rules.
					return decimal.TryParse(value, NumberStyles.Currency, CultureInfo.CurrentCulture, out decimalResult);
				case AttributeDataType.DateTime:
					DateTime dateResult;
					return DateTime.TryParse(value, out dateResult);
				case AttributeDataType.Numeric:
					return decimal.TryParse(value, out decimalResult);
				case AttributeDataType.Text:
					return true;
				// Any other data type is treated as invalid.
				default: return false;
			}
		}

		private bool ValidateDataValue(FormAttributeModel attribute, string value)
		{
			switch (attribute.dataType)
			{
				case AttributeDataType.Text:
					return (attribute.dataLength >= value.Length);
				case AttributeDataType.Numeric:
					return (ValidateNumericLength(value, attribute.dataLength) && ValidateNumericScale(value, attribute.dataScale));
				default:
					return true;
			}
		}

		/// <summary>
		/// Counts characters as digits, subtracting one when a "." appears after the first
		/// position. "123.45" therefore counts as 5, while ".5" counts as 2 and a minus sign is
		/// counted as a digit.
		/// </summary>
		private bool ValidateNumericLength(string value, int length)
		{
			if (value.IndexOf(".") > 0)
			{
				return (length >= value.Length - 1);
			}
			else
			{
				return (length >= value.Length);
			}
		}

		/// <summary>
		/// The scale is the number of characters after the first ".". For example, "1.250" has
		/// scale 3 and fails when the limit is 2.
		/// </summary>
		private bool ValidateNumericScale(string value, int length)
		{
			int DecimalPosition = value.IndexOf(".");
			if (DecimalPosition == -1)
			{
				return true;
			}
			else
			{
				return (length >= value.Substring(DecimalPosition + 1).Length);
			}
		}

		private string GetDataTypeDescription(FormAttributeModel attribute)
		{
			switch (attribute.dataType)
			{
				case AttributeDataType.Currency:
					return "Must be a currency value. Ex. $12.34";
				case AttributeDataType.DateTime:
					return "Must be a date. Ex. " + DateTime.Now.ToShortDateString();
				case AttributeDataType.Numeric:
					return string.Format("Must be a number (max digits {0}, max digits after decimal {1}). Ex. {2}", attribute.dataLength, attribute.dataScale, GetNumericTypeExample(attribute));
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Builds a sample number whose integer digits cycle 1 to 9 for dataLength minus dataScale
		/// places, then adds dataScale plus one fractional digits, which FormatNumber rounds back
		/// to dataScale places with the current culture's group separators. For length 5 and scale
		/// 2, "123.123" becomes "123.12".
		/// </summary>
		private string GetNumericTypeExample(FormAttributeModel attribute)
		{
			StringBuilder Number = new StringBuilder();
			int LoopValue = 1;
			for (int i = 1; i <= attribute.dataLength - attribute.dataScale; i++)
			{
				Number.Append(LoopValue);
				if (LoopValue < 9)
				{
					LoopValue += 1;
				}
				else
				{
					LoopValue = 1;
				}
			}
			if (attribute.dataScale > 0)
			{
				LoopValue = 1;
				Number.Append(".");
				for (int i = 0; i <= attribute.dataScale; i++)
				{
					Number.Append(LoopValue);
					if (LoopValue < 9)
					{
						LoopValue += 1;
					}
					else
					{
						LoopValue = 1;
					}
				}
			}

			return Strings.FormatNumber(Number.ToString(), attribute.dataScale, TriState.False, TriState.False, TriState.True);
		}

		/// <summary>
		/// KeyPreview is on, so the form sees the Enter character before the focused control does;
		/// marking it handled keeps the control from processing it.
		/// </summary>
		public void IndexingBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (Strings.Asc(e.KeyChar) == 13)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Enter adds the value to the list when the multi-value panel is showing, and otherwise
		/// acts as the OK button. Both handlers ignore their sender and args, so passing nulls is
		/// accepted.
		/// </summary>
		public void AttributeValueTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				if (MultiValuePanel.Visible)
				{
					AddMultiValueButton_Click(null, null);
				}
				else
				{
					AttributeOKButton_Click(null, null);
				}
				e.Handled = true;
			}
		}

		public void ApplyToAllCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The button shows Finish when applying this value to all matching attributes would
			// leave nothing else to prompt for. AttributeOKButton_Click relies on this text to
			// close the dialog.
			if (ApplyToAllCheckBox.Checked && RemainingPromptValues(true) == 0)
			{
				AttributeOKButton.Text = "Finish";
			}
			else
			{
				AttributeOKButton.Text = "Next";
			}
		}

		/// <summary>
		/// Works on the attribute chosen by the last PromptForValues call. An invalid entry stays
		/// in the box with its error shown, so the user can correct it.
		/// </summary>
		public void AddMultiValueButton_Click(object sender, EventArgs e)
		{
			var attribute = mPackage.Pages[mCurrentPageIndex].Form.attributes[mCurrentAttributeIndex];

			if (!string.IsNullOrEmpty(AttributeValueTextBox.Text))
			{
				if (ShowValidationError(AttributeValueTextBox, attribute, AttributeValueTextBox.Text))
				{
					// do nothing
				}
				else
				{
					MultiValueListBox.Items.Add(AttributeValueTextBox.Text);
					AttributeValueTextBox.Text = string.Empty;
					ClearError(AttributeValueTextBox);
				}
				AttributeValueTextBox.Focus();
			}
		}

		public void RemoveMultiValueButton_Click(object sender, EventArgs e)
		{
			// Removing an item shifts the indices after it and updates SelectedIndices, so the
			// first selected index is removed repeatedly until none are left.
			while (MultiValueListBox.SelectedIndices.Count > 0)
			{
				MultiValueListBox.Items.RemoveAt(MultiValueListBox.SelectedIndices[0]);
			}
		}

		public void AttributeOKButton_Click(object sender, EventArgs e)
		{
			var attribute = mPackage.Pages[mCurrentPageIndex].Form.attributes[mCurrentAttributeIndex];

			if (attribute.multiValue)
			{
				//add the last text typed as a value if they clicked OK and they wanted to save it. 
				if (!string.IsNullOrEmpty(AttributeValueTextBox.Text))
				{
					// Text typed but not yet added is offered as a last value. If the user agrees
					// but the text fails validation, it is not added and the list is checked as it
					// stands.
					if (MessageBox.Show(this, "Would you like to add " + AttributeValueTextBox.Text + " as a value to " + attribute.displayName + "?", "Add Index Value", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
					{
						AddMultiValueButton_Click(this, new EventArgs());
					}
				}
				if (attribute.required && MultiValueListBox.Items.Count == 0)
				{
					ShowRequiredError(MultiValueListBox, attribute);
				}
				else
				{
					// The sequence is moved past the current attribute before recounting, so an
					// optional attribute left empty is neither prompted for again nor counted.
					mCurrentAttributeSequence += 1;

					// The list box items are written into the attribute as its values, replacing
					// the single text-box path used for ordinary attributes.
					AttributeHelper.AddValues(ref attribute, MultiValueListBox.Items);

					if (ApplyToAllCheckBox.Checked)
					{
						ApplyToAll(attribute);
					}

					// Setting DialogResult closes the modal form. Finish comes from the counts
					// taken in SetUIControls or CheckedChanged, so the dialog can close without
					// recounting.
					if (AttributeOKButton.Text == "Finish" || RemainingPromptValues() == 0)
					{
						DialogResult = DialogResult.OK;
					}
					else
					{
						PromptForValues();
					}
				}
			}
			else
			{
				if (ShowValidationError(AttributeValueTextBox, attribute, AttributeValueTextBox.Text))
				{
					// do nothing
				}
				else
				{
					ClearError(AttributeValueTextBox);

					mCurrentAttributeSequence += 1;

					// An optional attribute accepts empty text here, which is stored as its value.
					attribute.dataValue = AttributeValueTextBox.Text;

					if (ApplyToAllCheckBox.Checked)
					{
						ApplyToAll(attribute);
					}

					if (AttributeOKButton.Text == "Finish" || RemainingPromptValues() == 0)
					{
						DialogResult = DialogResult.OK;
					}
					else
					{
						PromptForValues();
					}
				}
			}
		}
	}
}
