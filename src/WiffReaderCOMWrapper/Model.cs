/*
 * Wraps one Clearcore2 batch and writes its data to tab-separated text files. OpenWiffFile loads
 * the batch and selects sample 0. SelectSample and SelectExperiment then set the shared state
 * (_sample and _experiments) that most later calls read, so a batch must be loaded first. The TIC,
 * spectrum, averaged-spectrum and peak exports are named after the batch. The spectrum exports use
 * only the first selected experiment. The scan dumps go through WriteScans, which numbers every
 * scan of the sample and filters them with a predicate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clearcore2.Data;
using Clearcore2.Data.AnalystDataProvider;
using Clearcore2.Licensing;
using Clearcore2.RawXYProcessing;

namespace WiffReaderCOMWrapper
{
    internal class Model
    {
        private Batch _batch;
        private Sample _sample;
        private List<MSExperiment> _experiments;

        /// <summary>
        /// The licence keys are a static setting, so they are shared by every Model, and Close
        /// resets them to null.
        /// </summary>
        public Model(string licenseKey) { LicenseKeys.Keys = new[] { licenseKey }; }

        public bool IsAllExperimentsSelected { get; private set; }

        /// <summary>
        /// This is true only when exactly one experiment is selected and its type is not "MRM".
        /// "All" on a sample with a single non-MRM experiment therefore also gives true.
        /// </summary>
        public bool NeedMassRangeBasedXic {get { return _experiments.Count == 1 && _experiments[0].ExperimentType != "MRM"; }}

        public void OpenWiffFile(string fullPath)
        {
            _batch = AnalystDataProviderFactory.CreateBatch(fullPath);
            // The bool from SelectSample is ignored, so a batch with no samples leaves _sample and
            // _experiments as they were.
            SelectSample(0);
        }

        /// <summary>
        /// Only the batch is dropped, while _sample and _experiments keep their last values.
        /// </summary>
        public void CloseWiffFile() { _batch = null; }

        public void Close()
        {
            CloseWiffFile();
            LicenseKeys.Keys = null;
        }

        public string GetWiffFileName() { return _batch.Name; }

        /// <summary>
        /// This opens a separate batch from the path and does not touch _batch.
        /// </summary>
        public int GetNumberofSamples(string fullPath) { return AnalystDataProviderFactory.CreateBatch(fullPath).Samples.Count; }

        public string[] GetSampleNames() { return _batch.Samples.Select(s => s.Name).ToArray(); }

        public int NumberOfExperimentsInSample(int sampleIndex) { return _batch.Samples[sampleIndex].Experiments.Count; }

        public bool SelectSample(int sampleIndex)
        {
            // An out-of-range index changes no state.
            if (sampleIndex < 0 || sampleIndex >= _batch.Samples.Count)
                return false;
            _sample = _batch.Samples[sampleIndex];
            // Each sample change resets the selection to all experiments.
            SelectExperiment("All");
            return true;
        }

        public string GetSampleDescription() { return _sample.Description; }

        public string GetDadDataDescription() { return _sample.DadDescription; }

        public string[] GetExperiments()
        {
            // The labels are 1-based and SelectExperiment parses them back: two experiments give
            // "All", "Experiment 1", "Experiment 2".
            return _sample.Experiments.Select((e, i) => "Experiment " + (i + 1)).Prepend("All").ToArray();
        }

        public void SelectExperiment(string text)
        {
            // Any text other than "All" needs a second space-separated token that parses as an int
            // from 1 to the experiment count ("Experiment 2" gives index 1). Otherwise int.Parse
            // or the list indexer throws.
            IsAllExperimentsSelected = text == "All";
            _experiments = IsAllExperimentsSelected ? _sample.Experiments
                : new List<MSExperiment> { _sample.Experiments[int.Parse(text.Split(' ')[1]) - 1] };
        }

        public string GetExperimentDescription()
        {
            return string.Join(Environment.NewLine, _experiments.Select(e => e.Description));
        }

        private static XYData Tic(List<MassSpectrum> spectra)
        {
            // The x value is each scan's retention time and the y value is the sum of its
            // intensities, so a scan with no points gives 0.
            return new XYData(spectra.Select(s => s.RetentionTime), spectra.Select(s => s.YValues.Sum()));
        }

        public void GetTIC(int sampleIndex, int experimentIndex, out double[] time, out double[] intensity)
        {
            // This reads the batch by index and ignores the current sample and experiment
            // selection.
            var tic = Tic(_batch.Samples[sampleIndex].Experiments[experimentIndex].Spectra);
            time = tic.XValues;
            intensity = tic.YValues;
        }

        public void ExtractTIC()
        {
            // Scans of all selected experiments are merged and sorted by retention time. OrderBy
            // is stable, so scans with equal times keep their experiment order.
            SaveXYDataToFile(Tic(_experiments.SelectMany(e => e.Spectra).OrderBy(s => s.RetentionTime).ToList()), OutputPath("TIC"));
        }

        /// <summary>
        /// The extension is removed and the suffix is added, so "run.wiff" with "TIC" gives
        /// "run_TIC.txt". Each export kind overwrites its own file.
        /// </summary>
        private string OutputPath(string name) { return Path.ChangeExtension(_batch.Name, null) + "_" + name + ".txt"; }

        /// <summary>
        /// Zip stops at the shorter array. The doubles are formatted with the current culture.
        /// </summary>
        private static IEnumerable<string> Lines(XYData data) { return data.XValues.Zip(data.YValues, (x, y) => x + "\t" + y); }

        private static IEnumerable<string> Lines(PeakClass[] peaks) { return peaks.Select(p => p.ApexX + "\t" + p.ApexY); }

        public static void SaveXYDataToFile(XYData data, string filePath) { File.WriteAllLines(filePath, Lines(data)); }

        public static void SavePeaksToFile(PeakClass[] peaks, string filePath) { File.WriteAllLines(filePath, Lines(peaks)); }

        /// <summary>
        /// This always uses the first selected experiment, which is experiment 1 when "All" is
        /// selected, and it throws if none exist.
        /// </summary>
        private List<MassSpectrum> Spectra {get { return _experiments[0].Spectra; }}

        private int NearestIndex(double retentionTime)
        {
            // The scan with the smallest time distance wins, and ties go to the earlier scan. For
            // retention times [2, 1] and a target of 1.2, the distances are 0.8 and 0.2, which
            // gives index 1.
            return Spectra.IndexOf(Spectra.OrderBy(s => Math.Abs(s.RetentionTime - retentionTime)).First());
        }

        private XYData Average(int indexFrom, int indexTo)
        {
            // The range is inclusive and positional, not sorted by time. It needs indexFrom <=
            // indexTo, otherwise GetRange throws.
            var spectra = Spectra.GetRange(indexFrom, indexTo - indexFrom + 1);
            var points = spectra.SelectMany(s => s.XValues.Zip(s.YValues, (x, y) => new { x, y })).GroupBy(p => p.x).OrderBy(g => g.Key).ToList();
            // Points are grouped by exact m/z, and each sum is divided by the number of scans in
            // the range, not by how many scans contain that m/z. Two scans with (100:1, 101:3) and
            // (100:5) give 100:3 and 101:1.5.
            return new XYData(points.Select(g => g.Key), points.Select(g => g.Sum(p => p.y) / spectra.Count));
        }

        private void SavePeaks(XYData data) { SavePeaksToFile(new PeakFinder().FindPeaks(data), OutputPath("Peaks")); }

        public void ExtractSpectrumByScanIndex(int scanIndex, bool addZeros)
        {
            // The scan index is a position within the first selected experiment. The single and
            // averaged extractions share the "Spectrum" file.
            SaveXYDataToFile(addZeros ? Spectra[scanIndex].AddZeros() : Spectra[scanIndex], OutputPath("Spectrum"));
        }

        public void ExtractSpectrumByRT(double retentionTime, bool addZeros)
        {
            ExtractSpectrumByScanIndex(NearestIndex(retentionTime), addZeros);
        }

        public void FindPeaksForSpectrumExtractedByScanIndex(int scanIndex) { SavePeaks(Spectra[scanIndex]); }

        public void FindPeaksForSpectrumExtractedByRT(double retentionTime) { SavePeaks(Spectra[NearestIndex(retentionTime)]); }

        public void ExtractAverageSpectrumByScanIndex(int indexFrom, int indexTo)
        {
            SaveXYDataToFile(Average(indexFrom, indexTo), OutputPath("Spectrum"));
        }

        public void ExtractAverageSpectrumByRT(double rtFrom, double rtTo)
        {
            // Each time is mapped to its nearest scan separately. If rtFrom maps to a later
            // position than rtTo, Average throws.
            ExtractAverageSpectrumByScanIndex(NearestIndex(rtFrom), NearestIndex(rtTo));
        }

        public void FindPeaksForAverageSpectrumExtractedByScanIndex(int indexFrom, int indexTo) { SavePeaks(Average(indexFrom, indexTo)); }

        public void FindPeaksForAverageSpectrumExtractedByRT(double rtFrom, double rtTo)
        {
            SavePeaks(Average(NearestIndex(rtFrom), NearestIndex(rtTo)));
        }

        private void WriteScans(string path, Func<MSExperiment, int, MassSpectrum, bool> include, Func<MassSpectrum, IEnumerable<string>> points)
        {
            var lines = new List<string>();
            var number = 0;
            // Numbering runs over every experiment of the sample and counts excluded scans too, so
            // a scan's number does not depend on the filter. With two experiments of two scans
            // each, the second experiment's scans are numbers 2 and 3.
            foreach (var experiment in _sample.Experiments)
                foreach (var scan in experiment.Spectra)
                {
                    if (include(experiment, number, scan))
                        lines.AddRange(points(scan).Prepend(number + "\t" + scan.RetentionTime + "\t" + scan.ParentMZ));
                    number++;
                }
            File.WriteAllLines(path, lines);
        }

        public void getScansHeaderInfo(string theOutputFilePath)
        {
            // Only headers are written, and only for scans of the selected experiments.
            WriteScans(theOutputFilePath, (e, n, s) => _experiments.Contains(e), s => new string[0]);
        }

        public void getAllScansHeaderData(string theOutputFilePath) { WriteScans(theOutputFilePath, (e, n, s) => true, s => new string[0]); }

        public void getAllScansData(string theOutputFilePath, bool isPrecursorFilter)
        {
            // With the filter on, only scans with a precursor m/z above zero are kept.
            WriteScans(theOutputFilePath, (e, n, s) => !isPrecursorFilter || s.ParentMZ > 0, Lines);
        }

        public void getSelectedScansData(string theOutputFilePath, string theSelScansFileLocation, int theTotalScansCount, bool isPrecursorFilter, bool isNewTOFWiff_File)
        {
            // The file must hold one integer per line, because int.Parse throws on anything else.
            // Duplicates collapse into one entry.
            var numbers = new HashSet<int>(File.ReadAllLines(theSelScansFileLocation).Select(int.Parse));
            // A selected number below theTotalScansCount, say 2 with total 3, is kept, while 3 is
            // dropped. With isNewTOFWiff_File set, peak apexes are written instead of the raw
            // points.
            WriteScans(theOutputFilePath, (e, n, s) => n < theTotalScansCount && numbers.Contains(n) && (!isPrecursorFilter || s.ParentMZ > 0),
                s => isNewTOFWiff_File ? Lines(new PeakFinder().FindPeaks(s)) : Lines(s));
        }

        public void WriteAllSpectra() { WriteScans(OutputPath("AllSpectra"), (e, n, s) => _experiments.Contains(e), Lines); }

        /// <summary>
        /// This covers every experiment, not just the selection, and keeps only scans that have a
        /// precursor.
        /// </summary>
        public void ExtractIdaPrecursorsInfo() { WriteScans(OutputPath("IdaPrecursors"), (e, n, s) => s.ParentMZ > 0, s => new string[0]); }
    }
}
