/*
 * Exposes WIFF data reading to COM clients by forwarding each call to a single Model instance held
 * in _model. LicenseKey creates that instance, so it must be called before any other instance
 * method; until then the others dereference a null field. The two entry points that take a file
 * path check that the file exists before reaching Model, and report a missing file with false or
 * -1 instead of an exception. Extraction, peak-finding and scan-export calls return nothing here,
 * and their effect is whatever Model does with the arguments passed through.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Clearcore2.Data;
using Clearcore2.Data.AnalystDataProvider;
using Clearcore2.RawXYProcessing;

namespace WiffReaderCOMWrapper
{
    /// <summary>
    /// The fixed IID lets registered COM clients keep binding to this interface across rebuilds.
    /// Member order here sets the interface's slot layout, so new members belong at the end to
    /// avoid breaking early-bound callers.
    /// </summary>
    [Guid("374FD8A6-7E3D-49C1-8641-9239F0461071")]
    public interface IWiffReader
    {
        void LicenseKey(string licenseKey);
        /// <summary>
        /// VariantBool returns true as VARIANT_BOOL -1 and false as 0, the form Automation clients
        /// expect.
        /// </summary>
        [return : MarshalAs(UnmanagedType.VariantBool)]
        bool OpenWiffFile(string fullPath);
        void CloseWiffFile();
        void Close();
        int NumberOfSamplesInWiffFile(string fullPath);
        int NumberOfExperimentsInSample(int sampleIndex);
        [return: MarshalAs(UnmanagedType.VariantBool)]
        bool GetTIC(int sampleIndex, int experimentindex, out double[] time, out double[] intensity);
        string GetWiffFileName();

        string[]  GetSampleNames();
        bool SelectSample(int sampleIndex);
        void WriteAllSpectra();
        void getScansHeaderInfo(string theOutputFilePath);
        void getAllScansHeaderData(string theOutputFilePath);
        void getAllScansData(string theOutputFilePath, bool isPrecursorFilter);
        void getSelectedScansData(string theOutputFilePath, string theSelScansFileLocation, int theTotalScansCount, bool isPrecursorFilter, bool isNewTOFWiff_File);
        string[] GetExperiments();
        void SelectExperiment(string text);
        string GetExperimentDescription();
        void ExtractTIC();
        void ExtractSpectrumByRT(double retentionTime, bool addZeros);
        void FindPeaksForSpectrumExtractedByRT(double retentionTime);
        void ExtractSpectrumByScanIndex(int scanIndex, bool addZeros);
        void FindPeaksForSpectrumExtractedByScanIndex(int scanIndex);
        void ExtractAverageSpectrumByRT(double rtFrom, double rtTo);
        void FindPeaksForAverageSpectrumExtractedByRT(double rtFrom, double rtTo);
        void ExtractAverageSpectrumByScanIndex(int indexFrom, int indexTo);
        void FindPeaksForAverageSpectrumExtractedByScanIndex(int indexFrom, int indexTo);
        void ExtractIdaPrecursorsInfo();

        string GetSampleDescription();
        string GetDadDataDescription();
    }

    /// <summary>
    /// ClassInterfaceType.None publishes no class interface, so COM sees only IWiffReader.
    /// IsAllExperimentsSelected, NeedMassRangeBasedXic and the static save helpers can be reached
    /// only from .NET code.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IWiffReader))]
    [Guid("17A4B8B9-477F-4E49-B896-91BD75FCCEDE")]
    [ProgId("BELMEVAN.WiffReader")]
    public class WiffReaderWrapper : IWiffReader
    {
        /// <summary>
        /// Stays null until LicenseKey runs; every other instance member dereferences it.
        /// </summary>
        private Model _model;

        /// <summary>
        /// Calling this again replaces the model, which drops any state the previous instance held.
        /// </summary>
        public void LicenseKey(string licenseKey)
        {
            _model = new Model(licenseKey);
        }

        public bool OpenWiffFile(string fullPath)
        {
            // A missing path returns false without touching _model, so a COM caller can test the
            // result instead of catching an exception.
            if (!File.Exists(fullPath))
                return false;
            _model.OpenWiffFile(fullPath);
            return true;
        }

        public void CloseWiffFile()
        {
            _model.CloseWiffFile();
        }

        public void Close()
        {
            _model.Close();
        }

        public int NumberOfSamplesInWiffFile(string fullPath)
        {
            // -1 marks a missing file, which keeps it distinct from a real count of zero samples.
            if (!File.Exists(fullPath))
                return -1;
            return _model.GetNumberofSamples(fullPath);
        }

        public int NumberOfExperimentsInSample(int sampleIndex)
        {
            return _model.NumberOfExperimentsInSample(sampleIndex);
        }

        [return : MarshalAs(UnmanagedType.VariantBool)]
        public bool GetTIC(int sampleIndex, int experimentIndex, out double[] time, out double[] intensity)
        {
            // Success means the time array came back with at least one point; the intensity array
            // is not checked.
            _model.GetTIC(sampleIndex, experimentIndex, out time, out intensity);
            return time.Length > 0;
        }

        public string GetWiffFileName()
        {
            return _model.GetWiffFileName();
        }

        public string[] GetSampleNames()
        {
            return _model.GetSampleNames();
        }

        public bool SelectSample(int sampleIndex)
        {
            return _model.SelectSample(sampleIndex);
        }

        public void WriteAllSpectra()
        {
            _model.WriteAllSpectra();
        }

        public void getScansHeaderInfo(string theOutputFilePath)
        {
            _model.getScansHeaderInfo(theOutputFilePath);
        }

        public void getAllScansHeaderData(string theOutputFilePath)
        {
            _model.getAllScansHeaderData(theOutputFilePath);
        }

        public void getAllScansData(string theOutputFilePath, bool isPrecursorFilter)
        {
            _model.getAllScansData(theOutputFilePath, isPrecursorFilter);
        }

        /// <summary>
        /// All five arguments pass through unchanged, so this layer reads neither the
        /// selected-scans file nor the count.
        /// </summary>
        public void getSelectedScansData(string theOutputFilePath, string theSelScansFileLocation, int theTotalScansCount, bool isPrecursorFilter, bool isNewTOFWiff_File)
        {
            _model.getSelectedScansData(theOutputFilePath, theSelScansFileLocation, theTotalScansCount, isPrecursorFilter, isNewTOFWiff_File);
        }

        public string[] GetExperiments()
        {
            return _model.GetExperiments();
        }

        public void SelectExperiment(string text)
        {
            _model.SelectExperiment(text);
        }

        public string GetExperimentDescription()
        {
            return _model.GetExperimentDescription();
        }

        /// <summary>
        /// This property is not on IWiffReader, so COM clients cannot read it.
        /// </summary>
        public bool IsAllExperimentsSelected
        {
            get { return _model.IsAllExperimentsSelected; }
        }

        public bool NeedMassRangeBasedXic {get { return _model.NeedMassRangeBasedXic; }}

        public void ExtractTIC()
        {
            _model.ExtractTIC();
        }

        /// <summary>
        /// Static members are not exposed through COM; this only forwards to Model's static helper
        /// for .NET callers.
        /// </summary>
        public static void SaveXYDataToFile(XYData data, string filePath)
        {
            Model.SaveXYDataToFile(data, filePath);
        }

        public static void SavePeaksToFile(PeakClass[] peaks, string filePath)
        {
            Model.SavePeaksToFile(peaks, filePath);
        }

        /// <summary>
        /// addZeros passes through unchanged, so its effect on the extracted spectrum is decided by
        /// Model.
        /// </summary>
        public void ExtractSpectrumByRT(double retentionTime, bool addZeros)
        {
            _model.ExtractSpectrumByRT(retentionTime, addZeros);
        }

        public void FindPeaksForSpectrumExtractedByRT(double retentionTime)
        {
            _model.FindPeaksForSpectrumExtractedByRT(retentionTime);
        }

        public void ExtractSpectrumByScanIndex(int scanIndex, bool addZeros)
        {
            _model.ExtractSpectrumByScanIndex(scanIndex, addZeros);
        }

        public void FindPeaksForSpectrumExtractedByScanIndex(int scanIndex)
        {
            _model.FindPeaksForSpectrumExtractedByScanIndex(scanIndex);
        }

        /// <summary>
        /// rtFrom and rtTo are not checked here, and this layer does not require rtFrom to be at
        /// most rtTo.
        /// </summary>
        public void ExtractAverageSpectrumByRT(double rtFrom, double rtTo)
        {
            _model.ExtractAverageSpectrumByRT(rtFrom, rtTo);
        }

        public void FindPeaksForAverageSpectrumExtractedByRT(double rtFrom, double rtTo)
        {
            _model.FindPeaksForAverageSpectrumExtractedByRT(rtFrom, rtTo);
        }

        /// <summary>
        /// The index range reaches Model unvalidated, so out-of-range or reversed indices are
        /// handled, or not, there.
        /// </summary>
        public void ExtractAverageSpectrumByScanIndex(int indexFrom, int indexTo)
        {
            _model.ExtractAverageSpectrumByScanIndex(indexFrom, indexTo);
        }

        public void FindPeaksForAverageSpectrumExtractedByScanIndex(int indexFrom, int indexTo)
        {
            _model.FindPeaksForAverageSpectrumExtractedByScanIndex(indexFrom, indexTo);
        }

        public void ExtractIdaPrecursorsInfo()
        {
            _model.ExtractIdaPrecursorsInfo();
        }

        public string GetSampleDescription()
        {
            return _model.GetSampleDescription();
        }

        public string GetDadDataDescription()
        {
            return _model.GetDadDataDescription();
        }
    }
}
