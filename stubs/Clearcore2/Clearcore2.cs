// Stands in for SCIEX's Clearcore2 libraries, which no registry serves; it refuses every licence key.
using System;
using System.Collections.Generic;
using System.Linq;
using Clearcore2.Data;

namespace Clearcore2.Licensing
{
    public static class LicenseKeys
    {
        public static string[] Keys { get; set; }
    }
}

namespace Clearcore2.Data.AnalystDataProvider
{
    public static class AnalystDataProviderFactory
    {
        public static Batch CreateBatch(string path)
        {
            throw new UnauthorizedAccessException("This Clearcore2 stand-in refuses every licence key.");
        }
    }
}

namespace Clearcore2.Data
{
    public class XYData
    {
        public double[] XValues, YValues;

        public XYData(IEnumerable<double> xValues, IEnumerable<double> yValues)
        {
            XValues = xValues.ToArray();
            YValues = yValues.ToArray();
        }
    }

    public class MassSpectrum : XYData
    {
        public double RetentionTime, ParentMZ;

        public MassSpectrum(double retentionTime, double parentMZ, params double[] points)
            : base(points.Where((p, i) => i % 2 == 0), points.Where((p, i) => i % 2 == 1))
        {
            RetentionTime = retentionTime;
            ParentMZ = parentMZ;
        }

        public XYData AddZeros()
        {
            return new XYData(XValues.SelectMany(x => new[] { x, x, x }), YValues.SelectMany(y => new[] { 0, y, 0 }));
        }
    }

    public class MSExperiment
    {
        public string ExperimentType, Description;
        public List<MassSpectrum> Spectra = new List<MassSpectrum>();
    }

    public class Sample
    {
        public string Name, Description, DadDescription;
        public List<MSExperiment> Experiments = new List<MSExperiment>();
    }

    public class Batch
    {
        public string Name;
        public List<Sample> Samples = new List<Sample>();
    }
}

namespace Clearcore2.RawXYProcessing
{
    public class PeakClass
    {
        public double ApexX, ApexY;
    }

    public class PeakFinder
    {
        public PeakClass[] FindPeaks(XYData data)
        {
            var y = data.YValues;
            return Enumerable.Range(0, y.Length)
                .Where(i => y[i] > (i > 0 ? y[i - 1] : 0) && y[i] >= (i + 1 < y.Length ? y[i + 1] : 0))
                .Select(i => new PeakClass { ApexX = data.XValues[i], ApexY = y[i] }).ToArray();
        }
    }
}
