/*
 * Defines the tags written into metric log entries and the codes that identify selbeVio
 * applications. Each LogMetricType member carries its tag in a DescriptionAttribute, which is read
 * back through GetDescription. Several members are aliases that share a number and a tag with an
 * earlier member.
 */
using System.ComponentModel;

namespace selbeVio.Common.Utilities
{
    /// <summary>
    /// Members without an explicit value count up from the previous one (PrefixAll 0,
    /// StartEsignLoad 1, EndEsignLoad 2), so inserting a member shifts every later number.
    /// </summary>
    public enum LogMetricType
    {
        [Description("[Metric]")]
        PrefixAll,
        /// <summary>
        /// An alias's value equals its target, so ToString may return either name; giving both the
        /// same tag keeps GetDescription's output the same.
        /// </summary>
        [Description("[Metric]")]
        PUTLOG = PrefixAll,
        [Description("[eSignLoadBegin]")]
        StartEsignLoad,
        [Description("[eSignLoadBegin]")]
        AppLaunched = StartEsignLoad,
        [Description("[eSignLoadEnd]")]
        EndEsignLoad,
        [Description("[CheckServiceBegin]")]
        StartCheckService,
        [Description("[CheckServiceEnd]")]

        EndCheckService,
        [Description("[FormUpdateBegin]")]

        StartFormUpdate,
        [Description("[FormUpdateBegin]")]
        LoadForms = StartFormUpdate,
        [Description("[FormUpdateEnd]")]

        EndFormUpdate,
        [Description("[FormUpdateEnd]")]
        LoadFormsComplete = EndFormUpdate,
        [Description("[SaveDataToDiskBegin]")]

        StartSaveData,
        [Description("[SaveDataToDiskBegin]")]
        FileWriteStart = StartSaveData,
        [Description("[SaveDataToDiskEnd]")]

        EndSaveData,
        [Description("[SaveDataToDiskEnd]")]
        FileWriteEnd = EndSaveData,
        [Description("[CreateFinalPDFBegin]")]

        StartCreatePdf,
        [Description("[CreateFinalPDFEnd]")]

        EndCreatePdf,
        [Description("[IndexingBegin]")]

        StartIndexing,
        [Description("[IndexingEnd]")]

        EndIndexing,
        [Description("[PrintBegin]")]

        StartPrint,
        [Description("[PrintEnd]")]

        EndPrint,
        [Description("[SelectFormSetBegin]")]

        StartSelectFormSet,
        [Description("[SelectFormSetEnd]")]

        EndSelectFormSet,
        [Description("[PackageReplaced]")]

        PackageReplaced,
        [Description("[eSignReloadBegin]")]

        StartEsignReload,
        [Description("[eSignReloadEnd]")]

        EndEsignReload,
        [Description("[PageCount]")]

        PageCount,
        [Description("[FormsRefreshed]")]
        FormsRefreshed,
        [Description("[FormsRefreshed]")]
        FormsUpdated = FormsRefreshed,
        [Description("[DocumentCompleteBegin]")]
        StartDocumentComplete
    }

    /// <summary>
    /// Unknown is -1 and no member is 0, so a default value has no name. eReceipt through PC count
    /// on from eSign, which makes PC 29, and Uplink jumps to 38.
    /// </summary>
    public enum selbeVioApplication
    {
        Unknown = -1,
        Core = 1,
        Web = 10,
        eSign = 22,
        eReceipt,
        eReceiptWithItemCapture,
        Trak,
        Work,
        Scan,
        ID,
        PC,
        Uplink = 38
    }
}
