/*
 * Converts a ChartDataContainer to and from JSON text whose top-level "series" array holds each
 * series' name, SeriesDataType name and values array. Deserialize first checks the root for a
 * "structureType" property and, when present, hands the whole text to OaxJsonImporter. Otherwise
 * ParseDocument rebuilds typed DataSeries by choosing a per-type element reader and delegating to
 * ParseSeries. The Stream overload reads everything as text and reuses the string path without
 * closing the stream.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using lanvaRix.Data;

namespace lanvaRix.Engine;

internal static class ChartDataSerializer
{
	// Schreibt die Datenreihen als "series"-Array; jede Reihe mit Name,
	// Datentyp und ihren Werten.

	private static readonly JsonSerializerOptions WriteOpts = new()
	{
		WriteIndented = true,
	};

	internal static string Serialize(ChartDataContainer data)
	{
		var series = new JsonArray();

		foreach (var s in data.GetAllSeries())
		{
			var values = new JsonArray();
			foreach (var v in s.ValuesAsObjects)
			{
				// DateTime is written as an "o" string because JSON has no date type, and
				// ParseDocument reads it back with RoundtripKind; types not listed, such as
				// double, fall back to ToString() and are stored as strings.
				JsonNode? node = v switch
				{
					string str => JsonValue.Create(str),
					int i => JsonValue.Create(i),
					long l => JsonValue.Create(l),
					decimal dec => JsonValue.Create(dec),
					float f => JsonValue.Create(f),
					DateTime dt => JsonValue.Create(dt.ToString("o")),
					bool b => JsonValue.Create(b),
					null => null,
					_ => JsonValue.Create(v.ToString()),
				};
				values.Add(node);
			}

			// dataType is stored as the enum member name, e.g. "Int", which Enum.TryParse in
			// ParseDocument turns back into the value.
			series.Add(new JsonObject
			{
				["name"] = s.Name,
				["dataType"] = s.DataType.ToString(),
				["values"] = values,
			});
		}

		var doc = new JsonObject { ["series"] = series };
		return doc.ToJsonString(WriteOpts);
	}

	// Liest Daten: OAX-Dokumente über den OAX-Importer, sonst das native
	// Serienformat, wie es Serialize() schreibt.
	internal static ChartDataContainer Deserialize(string json)
	{
		// Malformed JSON throws JsonException here, outside ParseDocument's try, so it is not
		// rewrapped as InvalidDataException.
		using var doc = JsonDocument.Parse(json);

		// OAX-Datenvertrag: structureType + series[category/time/measures]
		if (doc.RootElement.TryGetProperty("structureType", out _))
		{
			// Der Importer erwartet einen Stream – wir müssen einen erstellen.
			using var stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
			return OaxJsonImporter.Import(stream);
		}

		return ParseDocument(doc);
	}

	// Stream-Overload – liest den Stream als Text und übergibt an Deserialize(string).
	internal static ChartDataContainer Deserialize(Stream stream)
	{
		// leaveOpen: true leaves disposal to the caller, e.g. the using around the entry stream in
		// ChartContainerFile; BOM detection also lets UTF-16 input be read.
		using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true);
		var json = reader.ReadToEnd();
		return Deserialize(json);
	}

	// Native Chart-Daten (series-Format, wie von Serialize() geschrieben)
	private static ChartDataContainer ParseDocument(JsonDocument doc)
	{
		try
		{
			var target = new ChartDataContainer();

			var seriesEl = doc.RootElement.GetProperty("series");
			foreach (var s in seriesEl.EnumerateArray())
			{
				// A missing name, dataType or values property throws KeyNotFoundException, which
				// the catch below turns into InvalidDataException.
				var name = s.GetProperty("name").GetString() ?? string.Empty;
				// Enum.TryParse is case-sensitive here, so a series with dataType "int" is skipped
				// without error while "Int" is kept.
				var typeStr = s.GetProperty("dataType").GetString() ?? string.Empty;
				var vals = s.GetProperty("values");

				// dataType als String wird bewusst wieder zum Enum-Wert gemappt,
				// sodass JSON-Override unabhängig von JsonStringEnumConverter bleibt.
				if (!Enum.TryParse<SeriesDataType>(typeStr, out var dataType))
					continue;

				IDataSeries built = dataType switch
				{
					SeriesDataType.String => ParseSeries(name, vals, e => e.GetString()),
					SeriesDataType.Int => ParseSeries(name, vals, e => e.GetInt32()),
					SeriesDataType.Long => ParseSeries(name, vals, e => e.GetInt64()),
					SeriesDataType.Decimal => ParseSeries(name, vals, e => e.GetDecimal()),
					SeriesDataType.Float => ParseSeries(name, vals, e => e.GetSingle()),
					SeriesDataType.DateTime => ParseSeries(name, vals,
						e => DateTime.Parse(e.GetString()!, CultureInfo.InvariantCulture,
							DateTimeStyles.RoundtripKind)),
					SeriesDataType.Bool => ParseSeries(name, vals, e => e.GetBoolean()),
					_ => ParseSeries(name, vals, e => e.GetString()),
				};

				target.AddSeries(built);
			}

			return target;
		}
		catch (Exception ex) when (ex is not InvalidDataException)
		{
			// Other failures, e.g. InvalidOperationException from GetInt32 on a string value, are
			// rewrapped so callers see one type with the cause as InnerException.
			throw new InvalidDataException("data.json konnte nicht gelesen werden.", ex);
		}
	}

	private static DataSeries<T> ParseSeries<T>(
		string name,
		JsonElement vals,
		Func<JsonElement, T> parse)
	{
		// A JSON null becomes default(T), that is 0 for Int, false for Bool and null for String; a
		// values property that is not an array makes GetArrayLength throw.
		var list = new List<T>(vals.GetArrayLength());
		foreach (var item in vals.EnumerateArray())
			list.Add(item.ValueKind == JsonValueKind.Null ? default! : parse(item));
		return new DataSeries<T>(name, list);
	}
}
