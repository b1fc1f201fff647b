/*
 * Abstract base for series whose points carry four values, leaving each subclass to decide how
 * points are produced.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml.Serialization;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DataObjects.ChartData.DataPoints;
using System.Threading;

namespace ApplicationLogic.DataObjects.ChartData
{
	[Serializable]
	[XmlInclude(typeof(FourValueColumnDataSeries))]

	public abstract class FourValueDataSeries : BaseDataSeries
	{
		public abstract IEnumerable<FourValueDataPoint> GetSeriesPoints(Project project, PropertyReference reference, int amount, DataPointGroupHandler grouper = null, CancellationToken ct = default);
		protected FourValueDataSeries() : base() { }

		public FourValueDataSeries(string name) : base(name)
		{

		}
	}
}
