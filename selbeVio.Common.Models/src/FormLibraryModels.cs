using System;
using System.Collections.Generic;
using System.Drawing;
using selbeVio.Common.FormLibrary.Enumerations;

namespace selbeVio.Common.FormLibrary.Enumerations
{
    public enum FormType
    {
        Document = 0,
        Iframe = 1
    }

    /// <summary>
    /// The data type of a form attribute, as the server's form library names it; Date is the
    /// name ArchiveTools gives the date type that IndexingBox calls DateTime.
    /// </summary>
    public enum AttributeDataType
    {
        Text = 1,
        Numeric = 2,
        Currency = 3,
        DateTime = 4,
        Date = DateTime
    }

    /// <summary>
    /// Where an attribute's value comes from: typed in, read from a barcode, or none.
    /// </summary>
    public enum DataSource
    {
        NullSource = 0,
        TextValue = 1,
        BarcodeValue = 2
    }
}

namespace selbeVio.Common.FormLibrary
{
    /// <summary>
    /// An area of a page, in page pixels.
    /// </summary>
    public class FormArea
    {
        public FormArea(Rectangle area)
        {
            Area = area;
        }

        public Rectangle Area { get; set; }
    }

    /// <summary>
    /// A signature area of a page and the signer who signs it.
    /// </summary>
    public class Signature : FormArea
    {
        public enum SignatureZoneSetting
        {
            Unspecified = 0,
            Required = 1,
            Optional = 2,
            Formset = 3
        }

        public Signature(Rectangle area) : base(area)
        {
        }

        public string SignerType { get; set; }
        public int SignerNumber { get; set; }
        public bool ShowDateSigned { get; set; }
        public SignatureZoneSetting ZoneSetting { get; set; }
    }
}

namespace selbeVio.Common.FormLibrary.Models
{
    /// <summary>
    /// A form as the server sends it: its document type, recognition rules, signature areas and
    /// index attributes.
    /// </summary>
    public class FormModel
    {
        public int id { get; set; }
        public string name { get; set; }
        public int documentTypeId { get; set; }
        public string documentTypeDisplayName { get; set; }
        public FormType formType { get; set; }
        public int applicationId { get; set; }
        public bool archive { get; set; }
        public DateTime lastUpdated { get; set; }
        public bool useBarcodeRecognition { get; set; }
        public int barcodePageNumber { get; set; }
        public List<FormPageMarkModel> pageMarks { get; set; } = new List<FormPageMarkModel>();
        public List<FormSignatureModel> signatures { get; set; } = new List<FormSignatureModel>();
        public List<FormAttributeModel> attributes { get; set; } = new List<FormAttributeModel>();
        public SmartFormModel smartForm { get; set; }
    }

    /// <summary>
    /// A form as one form set uses it: a key form, its fixed page position (0 for any) and
    /// whether it starts a new document.
    /// </summary>
    public class FormSetFormModel : FormModel
    {
        public bool keyForm { get; set; }
        public bool required { get; set; }
        public int pageOrderNumber { get; set; }
        public bool beginNewDocument { get; set; }
    }

    public class SmartFormModel
    {
        public bool showDuringSigning { get; set; }
    }

    /// <summary>
    /// A mark image to look for within searchRegion of a page (both in page pixels).
    /// </summary>
    public class FormPageMarkModel
    {
        public Rectangle area { get; set; }
        public Rectangle searchRegion { get; set; }
        public byte[] selbevioerImage { get; set; }
    }

    public class FormSignatureModel
    {
        public Rectangle area { get; set; }
        public string signerType { get; set; }
        public int signerNumber { get; set; }
        public bool showDateSigned { get; set; }
        public Signature.SignatureZoneSetting signatureZoneSetting { get; set; }
    }

    public class FormAttributeModel
    {
        public int id { get; set; }
        public string displayName { get; set; }
        public string columnName { get; set; }
        public AttributeDataType dataType { get; set; }
        public DataSource dataSource { get; set; }
        public string dataValue { get; set; }
        public int dataLength { get; set; }
        public int dataScale { get; set; }
        public bool required { get; set; }
        public bool multiValue { get; set; }
    }

    /// <summary>
    /// A form set: its signing options, its forms and its signer types.
    /// </summary>
    public class FormSetModel
    {
        public int id { get; set; }
        public string name { get; set; }
        public bool allowPrint { get; set; }
        public bool viewAllPages { get; set; }
        public bool allowFreeFormSignatures { get; set; }
        public bool allowSignatureSkip { get; set; }
        public bool useDefaultPrinter { get; set; }
        public bool autoComplete { get; set; }
        public int appendPagesMode { get; set; }
        public int signButtonMode { get; set; }
        public bool enableRemoteSigning { get; set; }
        public int? oleProfile { get; set; }
        public int? workflowPlan { get; set; }
        /// <summary>
        /// How many pages from the first are searched for a key form; 0 for all.
        /// </summary>
        public int keyFormDepth { get; set; }
        public List<FormSetFormModel> forms { get; set; } = new List<FormSetFormModel>();
        public List<string> signerTypes { get; set; } = new List<string>();
    }

    /// <summary>
    /// A named group of form sets, each given by its id and name.
    /// </summary>
    public class FormSetGroupModel
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<ItemInfoModel> formSets { get; set; } = new List<ItemInfoModel>();
    }

    public class ItemInfoModel
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// An archive application and the index attributes it prompts for, in sequence.
    /// </summary>
    public class ApplicationModel
    {
        public int id { get; set; }
        public List<ApplicationAttributeModel> attributes { get; set; } = new List<ApplicationAttributeModel>();
    }

    public class ApplicationAttributeModel
    {
        public int id { get; set; }
        public string name { get; set; }
        public string internalName { get; set; }
        public int sequence { get; set; }
        public int dataLength { get; set; }
        public int dataScale { get; set; }
        public bool multiValue { get; set; }
    }
}
