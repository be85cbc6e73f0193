using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.EntityModels;
using Ixvabex.Common.Libraries.TestCalculation;

namespace Ixvabex.Common.Libraries.WebViews
{
    /// <summary>
    /// This is data type that holds all the main graphs that can be displayed
    /// </summary>
    public class WebGraphCollection
    {
        /// <summary>
        /// This represents the name and average value of a test result.
        /// i.e. Single LegRight - 34
        /// </summary>
        /// <value>The named scores.</value>
        [JsonProperty("namedScores")]
        public List<NamedScore> NamedScores { get; set; }

        /// <summary>
        /// Gets or sets the scatter graphs.
        /// </summary>
        /// <value>The scatter graphs.</value>
        [JsonProperty("scatterGraphs")]
        public List<WebScatterGraphDisplay> ScatterGraphs { get; set; }
        /// <summary>
        /// Gets or sets the scatter graphs for 3 dimensions.
        /// </summary>
        /// <value>The scatter graphs 3d.</value>
        [JsonProperty("scatterGraphs3d")]
        public List<WebScatterGraphDisplay3d> ScatterGraphs3d { get; set; }
    }

    /// <summary>
    /// This represents the name and average value of a test result.
    /// i.e. Single LegRight - 34
    /// </summary>
    public class NamedScore
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the score.
        /// </summary>
        /// <value>The score.</value>
        [JsonProperty("score")]
        public string Score { get; set; }
    }

    /// <summary>
    /// The graph itself with labels and series 
    /// </summary>
    public class WebScatterGraphDisplay
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the x label.
        /// </summary>
        /// <value>The x label.</value>
        [JsonProperty("xLabel")]
        public string XLabel { get; set; }

        /// <summary>
        /// Gets or sets the y label.
        /// </summary>
        /// <value>The y label.</value>
        [JsonProperty("yLabel")]
        public string YLabel { get; set; }

        /// <summary>
        /// Gets or sets the series.
        /// </summary>
        /// <value>The series.</value>
        [JsonProperty("series")]
        public List<WebScatterGraphSeries> Series { get; set; }
    }

    /// <summary>
    /// The graph itself with labels and series for 3 dimension graphs
    /// </summary>
    public class WebScatterGraphDisplay3d
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the x label.
        /// </summary>
        /// <value>The x label.</value>
        [JsonProperty("xLabel")]
        public string XLabel { get; set; }

        /// <summary>
        /// Gets or sets the y label.
        /// </summary>
        /// <value>The y label.</value>
        [JsonProperty("yLabel")]
        public string YLabel { get; set; }

        /// <summary>
        /// Gets or sets the z label.
        /// </summary>
        /// <value>The z label.</value>
        [JsonProperty("zLabel")]
        public string ZLabel { get; set; }

        /// <summary>
        /// Gets or sets the series.
        /// </summary>
        /// <value>The series.</value>
        [JsonProperty("series")]
        public List<WebScatterGraphSeries> Series { get; set; }
    }

    /// <summary>
    /// This represents a series in a display with points
    /// </summary>
    public class WebScatterGraphSeries
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty("name")]
        public string Name { get; set; }


        /// <summary>
        /// Gets or sets the points at (x, y).
        /// </summary>
        /// <value>The points.</value>
        [JsonProperty("points")]
        public List<double[]> Points { get; set; }
    }

    /// <summary>
    /// This class is for building web graph objects
    /// </summary>
    public static class WebGraphBuilder
    {
        /// <summary>
        /// The maximum number of points to smooth to
        /// </summary>
        private const int NumberOfPoints = 200;

        /// <summary>
        /// Builds a web line graph with one x array and with an implied y of (0-($y.Length-1))
        /// </summary>
        /// <param name="seriesName">Name of the series.</param>
        /// <param name="y">The y -- can be integers.</param>
        /// <returns>WebScatterGraphSeries.</returns>
        public static WebScatterGraphSeries BuildWebLineGraph(string seriesName, List<int> y)
        {
            // The cast chooses the List<double> x overload so that the x values default to
            // indices.
            return BuildWebLineGraph(seriesName, (List<double>) null, y);
        }

        /// <summary>
        /// Builds a web line graph with one x array and with an implied y of (0-($y.Length-1))
        /// </summary>
        /// <param name="seriesName">Name of the series.</param>
        /// <param name="y">The y.</param>
        /// <returns>WebScatterGraphSeries.</returns>
        public static WebScatterGraphSeries BuildWebLineGraph(string seriesName, List<double> y)
        {
            return BuildWebLineGraph(seriesName, (List<double>)null, y);
        }

        /// <summary>
        /// Builds a web line graph with a single point.
        /// </summary>
        /// <param name="seriesName">Name of the series.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>WebScatterGraphSeries.</returns>
        public static WebScatterGraphSeries BuildWebLineGraph(string seriesName, double x, double y)
        {
            return BuildWebLineGraph(seriesName, new List<double>() {x}, new List<double>() {y});
        }

        /// <summary>
        /// Builds a web line graph with one x array and with an implied y of (0-($y.Length-1))
        /// </summary>
        /// <param name="seriesName">Name of the series.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y -- if y is an integer list.</param>
        /// <returns>WebScatterGraphSeries.</returns>
        /// <exception cref="System.Exception">Arrays are not the same size</exception>
        public static WebScatterGraphSeries BuildWebLineGraph(string seriesName, List<double> x, List<int> y)
        {
            // A null y gives an empty, unnamed series instead of throwing.
            if (y == null)
            {
                return new WebScatterGraphSeries()
                {
                    // Fast-returning
                    Points = new List<double[]>()
                };
            }
            else
                return BuildWebLineGraph(seriesName, x, y.Select(n => (double) n).ToList());
        }

        /// <summary>
        /// Builds a web line graph with the specified name.
        /// </summary>
        /// <param name="seriesName">Name of the series.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>WebScatterGraphSeries.</returns>
        /// <exception cref="System.Exception">Arrays are not the same size</exception>
        public static WebScatterGraphSeries BuildWebLineGraph(string seriesName, List<double> x, List<double> y)
        {
            // A null y returns an empty series with no name; a null x alone is filled in below.
            if (y == null)
            {
                return new WebScatterGraphSeries()
                {
                    // Fast-returning
                    Points = new List<double[]>()
                };
            }


            // If we don't have an x list -- create one with 0...n-1 (as doubles) from the y list
            if (x == null)
            {
                // The default x is the zero-based index, e.g. a y of length 3 gets x = 0, 1, 2.
                x = y.Select((n, i) => (double) i).ToList();
            }

            // Both lists must be the same size
            if (x.Count != y.Count)
                throw new System.Exception("Arrays are not the same size");

            // Number of points = 200 -- take n count number -- always include last point
            int divisor = (y.Count <= NumberOfPoints) ? 1 : y.Count/NumberOfPoints;

            // Special case -- 2 immediate points far away from each other
            bool shortLinePointProcess = (y.Distinct().Count() == 2);

            List<double[]> points = new List<double[]>();
            for (int n = 0; n < x.Count; n++)
            {
                // The last point is always kept, so the line ends at the true final value.
                if (n%divisor == 0 || n == y.Count - 1 || (shortLinePointProcess && y[n] > 0))
                    points.Add(new double[] {x[n], y[n]});
            }

            return new WebScatterGraphSeries() {Name = seriesName, Points = points};
        }

        /// <summary>
        /// Builds a list of web line graphs.
        /// </summary>
        /// <param name="seriesPrefix">The series prefix.</param>
        /// <param name="m">The m.</param>
        /// <returns>List&lt;WebScatterGraphSeries&gt;.</returns>
        public static List<WebScatterGraphSeries> BuildWebLineGraphList(string seriesPrefix, MatlabMatrix m)
        {
            List<WebScatterGraphSeries> series = new List<WebScatterGraphSeries>();

            for (int i = 0; i < m.Count; i++)
            {
                MatlabArray y = m[i];
                int divisor = (y.Count <= NumberOfPoints) ? 1 : y.Count/NumberOfPoints;
                bool shortLinePointProcess = (y.Distinct().Count() == 2);
                List<double[]> points = new List<double[]>();
                // Here the x values are one-based, unlike the zero-based default in
                // BuildWebLineGraph.
                for (int n = 0; n < y.Count; n++)
                {
                    double yValue = y[n];
                    if (n%divisor == 0 || n == y.Count - 1 || (shortLinePointProcess && y[n] > 0))
                        points.Add(new double[] {n + 1, yValue});
                }

                // Series names use the zero-based matrix index as a suffix.
                series.Add(new WebScatterGraphSeries {Points = points, Name = $"{seriesPrefix} - {i}"});
            }

            return series;
        }

        /// <summary>
        /// This builds a web graph for three arrays
        /// </summary>
        /// <param name="seriesName">Name of the series.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        /// <returns>WebScatterGraphSeries.</returns>
        /// <exception cref="System.Exception">Arrays are not the same size</exception>
        public static WebScatterGraphSeries BuildWebLineGraph3d(string seriesName, List<double> x, List<double> y, List<double> z)
        {
            // This overload has no null guard; a null list throws before the size check.
            if (x.Count != y.Count || z.Count != x.Count)
                throw new System.Exception("Arrays are not the same size");

            // Divisor is so we don't have an unusally large number of points
            int divisor = (y.Count <= NumberOfPoints) ? 1 : y.Count / NumberOfPoints;
            List<double[]> points = new List<double[]>();

            for (int n = 0; n < x.Count; n++)
            {
                // There is no two-value spike handling in 3D; only every divisor-th point and the
                // last point are kept.
                if (n % divisor == 0 || n == y.Count - 1)
                    points.Add(new double[] { x[n], y[n], z[n] });
            }

            return new WebScatterGraphSeries() { Name = seriesName, Points = points };
        }

        /// <summary>
        /// This will build a web graph of many arrays
        /// </summary>
        /// <param name="seriesPrefix">The series prefix.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        /// <returns>List&lt;WebScatterGraphSeries&gt;.</returns>
        /// <exception cref="System.Exception">Arrays are not the same size</exception>
        public static List<WebScatterGraphSeries> BuildManyWebLineGraph3d(string seriesPrefix, List<double> x, List<double> y, List<double> z)
        {
            if (x.Count != y.Count || z.Count != x.Count)
                throw new System.Exception("Arrays are not the same size");
            
            List<WebScatterGraphSeries> series = new List<WebScatterGraphSeries>();
            // Each point becomes its own one-point series, so N inputs give N series.
            for (int n = 0; n < x.Count; n++)
            {
                series.Add(new WebScatterGraphSeries
                {
                    Name = $"{seriesPrefix} - {n}",
                    Points = new List<double[]>() {new double[] {x[n], y[n], z[n]}}
                });
            }

            return series;
        }

        /// <summary>
        /// This builds a line graph from multiple matlab matrices.
        /// </summary>
        /// <param name="seriesPrefix">The series prefix.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        /// <returns>List&lt;WebScatterGraphSeries&gt;.</returns>
        /// <exception cref="System.Exception">Arrays are not the same size</exception>
        public static List<WebScatterGraphSeries> BuildWebLineGraph3d(string seriesPrefix, MatlabMatrix x, MatlabMatrix y, MatlabMatrix z)
        {
            if (x.Count != y.Count || z.Count != x.Count)
                throw new System.Exception("Arrays are not the same size");

            List<WebScatterGraphSeries> series = new List<WebScatterGraphSeries>();

            // Divisor is so we don't have an unusally large number of points
            for (int i = 0; i < x.Count; i++)
            {
                MatlabArray arrX = x[i];
                MatlabArray arrY = y[i];
                MatlabArray arrZ = z[i];

                // Each row is checked separately, so a mismatch in any row throws after the
                // earlier rows were built.
                if (arrX.Count != arrY.Count ||  arrZ.Count != arrX.Count)
                    throw new System.Exception("Arrays are not the same size");

                int divisor = (arrY.Count <= NumberOfPoints) ? 1 : arrY.Count / NumberOfPoints;
                List <double[]> points = new List<double[]>();

                for (int n = 0; n < arrX.Count; n++)
                {
                    if (n % divisor == 0 || n == arrY.Count - 1)
                        points.Add(new double[] { arrX[n], arrY[n], arrZ[n] });
                }

                series.Add(new WebScatterGraphSeries() { Name = $"{seriesPrefix} - {i}", Points = points });
            }

            return series;
        }
    }
}
