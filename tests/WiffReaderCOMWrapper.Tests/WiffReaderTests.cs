/*
 * Builds an in-memory batch with one sample and two experiments, then places it in the wrapper's
 * private "_model" field's "_batch" by reflection, so no file is opened. Each test then drives the
 * wrapper and checks the text files written beside the temporary batch name.
 */
using System;
using System.IO;
using System.Reflection;
using Clearcore2.Data;
using WiffReaderCOMWrapper;
using Xunit;

public class WiffReaderTests
{
    /// <summary>
    /// The temporary path serves as the batch name, so the output files land beside it.
    /// WritesScanFiles also reuses it as the scan-selection file.
    /// </summary>
    private readonly string _wiff = Path.GetTempFileName();
    private readonly WiffReaderWrapper _reader = new WiffReaderWrapper();

    public WiffReaderTests()
    {
        // The MassSpectrum arguments are retention time, precursor m/z, then alternating m/z and
        // intensity values. The MS scans are stored out of time order (2 before 1), the MRM scans
        // have precursor 500, and the last scan is empty.
        var sample = new Sample { Experiments =
        {
            new MSExperiment { ExperimentType = "MS", Description = "MS", Spectra = { new MassSpectrum(2, 0, 100, 1, 101, 3, 102, 2), new MassSpectrum(1, 0, 100, 5, 102, 2) } },
            new MSExperiment { ExperimentType = "MRM", Description = "MRM", Spectra = { new MassSpectrum(3, 500, 200, 4, 201, 4), new MassSpectrum(4, 500) } }
        } };
        _reader.LicenseKey("key");
        var flags = BindingFlags.NonPublic | BindingFlags.Instance;
        // These field names must match the private fields, or GetField returns null and every test
        // fails at setup.
        var model = typeof(WiffReaderWrapper).GetField("_model", flags).GetValue(_reader);
        model.GetType().GetField("_batch", flags).SetValue(model, new Batch { Name = _wiff, Samples = { sample } });
        _reader.SelectSample(0);
    }

    private string[] Output(string name)
    {
        return File.ReadAllLines(Path.ChangeExtension(_wiff, null) + "_" + name + ".txt");
    }

    [Fact]
    public void OpeningRefusesMissingFilesAndEveryLicenceKey()
    {
        // The "x" suffix names a path that does not exist, so opening it is expected to give
        // false.
        Assert.False(_reader.OpenWiffFile(_wiff + "x"));
        Assert.Throws<UnauthorizedAccessException>(() => _reader.NumberOfSamplesInWiffFile(_wiff));
    }

    [Fact]
    public void SelectsSamplesAndExperiments()
    {
        Assert.False(_reader.SelectSample(1));
        Assert.Equal(new[] { "All", "Experiment 1", "Experiment 2" }, _reader.GetExperiments());
        Assert.Equal("MS" + Environment.NewLine + "MRM", _reader.GetExperimentDescription());
        // With "All" selected, two experiments are in play, so this is false. Selecting the single
        // MS experiment makes it true.
        Assert.False(_reader.NeedMassRangeBasedXic);
        _reader.SelectExperiment("Experiment 1");
        Assert.True(_reader.NeedMassRangeBasedXic);
    }

    [Fact]
    public void ExtractsTheTicInOrderOfRetentionTime()
    {
        _reader.ExtractTIC();
        // The sums are RT 1 → 5+2, RT 2 → 1+3+2, RT 3 → 4+4, and RT 4 → the empty scan.
        Assert.Equal(new[] { "1\t7", "2\t6", "3\t8", "4\t0" }, Output("TIC"));
    }

    [Fact]
    public void ExtractsSpectraAndPeaks()
    {
        _reader.ExtractSpectrumByRT(1.2, true);
        // The time 1.2 is nearest to the RT 1 scan, which is stored second.
        Assert.Equal(new[] { "100\t0", "100\t5", "100\t0", "102\t0", "102\t2", "102\t0" }, Output("Spectrum"));
        _reader.FindPeaksForAverageSpectrumExtractedByRT(1.9, 1.1);
        // The time 1.9 maps to position 0 and 1.1 to position 1. Averaging gives 100:3, 101:1.5
        // and 102:2, and the peaks are found among these.
        Assert.Equal(new[] { "100\t3", "102\t2" }, Output("Peaks"));
    }

    [Fact]
    public void WritesScanFiles()
    {
        File.WriteAllLines(_wiff, new[] { "0", "2", "3" });
        _reader.getSelectedScansData(_wiff + "x", _wiff, 3, true, true);
        // Scan 0 has no precursor and scan 3 is not below the total of 3, so only scan 2 remains,
        // written with its apex.
        Assert.Equal(new[] { "2\t3\t500", "200\t4" }, File.ReadAllLines(_wiff + "x"));
        _reader.ExtractIdaPrecursorsInfo();
        // Both MRM scans carry precursor 500 and are numbered after the two MS scans.
        Assert.Equal(new[] { "2\t3\t500", "3\t4\t500" }, Output("IdaPrecursors"));
    }
}
