using System;

namespace lanvaRix.Engine
{
    /// <summary>
    /// lanvaRix 
    /// </summary>
    public class ChartEngine
    {
        /// <summary>
        /// defaults
        /// </summary>
        public Template.AxisChartTemplate CreateBarTemplate(string name = "Dia: Bar")
        {
            var template = new Template.AxisChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.Axis,
                DefaultSeriesType = Template.Settings.SeriesChartType.Bar
            };
            // The palette is applied before the first series is added; that series takes its
            // colour from SeriesColorPalette at index Series.Count, which is 0 for a fresh
            // template.
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// defaults
        /// </summary>
        public Template.AxisChartTemplate CreateLineTemplate(string name = "Dia: Linie")
        {
            var template = new Template.AxisChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.Axis,
                DefaultSeriesType = Template.Settings.SeriesChartType.Line
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// defaults
        /// </summary>
        public Template.AxisChartTemplate CreatePointTemplate(string name = "Dia: Punkt")
        {
            var template = new Template.AxisChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.Axis,
                DefaultSeriesType = Template.Settings.SeriesChartType.Point
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// defaults
        /// </summary>
        public Template.RadialChartTemplate CreatePieTemplate(string name = "Dia: Pie")
        {
            // Radial templates set no DefaultSeriesType; only ChartType distinguishes pie, donut,
            // funnel and nested donut.
            var template = new Template.RadialChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.Pie
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// defaults
        /// </summary>
        public Template.RadialChartTemplate CreateDonutTemplate(string name = "Dia: Donut")
        {
            var template = new Template.RadialChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.Donut
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// defaults
        /// </summary>
        public Template.RadialChartTemplate CreateFunnelTemplate(string name = "Dia: Trichter")
        {
            var template = new Template.RadialChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.Funnel
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// defaults
        /// </summary>
        public Template.RadialChartTemplate CreateNestedDonutTemplate(string name = "Dia: Nested-Donut")
        {
            var template = new Template.RadialChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.NestedDonut
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// defaults
        /// </summary>
        public Template.AxisChartTemplate CreateFullStackedBarTemplate(string name = "Dia: Bar 100 %")
        {
            var template = new Template.AxisChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.FullStackedAxis,
                DefaultSeriesType = Template.Settings.SeriesChartType.FullStackedBar
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// defaults
        /// </summary>
        public Template.AxisChartTemplate CreateHorizontalBarTemplate(string name = "Dia: Horiz. Bar")
        {
            var template = new Template.AxisChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.HorizontalAxis,
                DefaultSeriesType = Template.Settings.SeriesChartType.Bar
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// defaults
        /// </summary>
        public Template.AxisChartTemplate CreateHorizontalFullStackedBarTemplate(string name = "Dia: Horiz. Bar 100 %")
        {
            var template = new Template.AxisChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.HorizontalFullStackedAxis,
                DefaultSeriesType = Template.Settings.SeriesChartType.FullStackedBar
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// defaults
        /// </summary>
        public Template.AxisChartTemplate CreateFullStackedLineTemplate(string name = "Dia: Linie 100 %")
        {
            // Uses ChartType FullStackedAxis together with a full-stacked line series type, so ChartType
            // alone does not tell bar from line here.
            var template = new Template.AxisChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.FullStackedAxis,
                DefaultSeriesType = Template.Settings.SeriesChartType.FullStackedLine
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// defaults
        /// </summary>
        public Template.AxisChartTemplate CreateFullStackedAreaTemplate(string name = "Dia: Fläche 100 %")
        {
            // Same as the line variant: ChartType FullStackedAxis with a full-stacked area series type.
            var template = new Template.AxisChartTemplate
            {
                Name = name,
                ChartType = Template.ChartTemplateType.FullStackedAxis,
                DefaultSeriesType = Template.Settings.SeriesChartType.FullStackedArea
            };
            ApplyDefaultPalette(template);
            template.Series.Add(CreateSeriesTemplate(template.Series.Count));
            return template;
        }

        /// <summary>
        /// Appends the shared palette to the template's palette; calling it twice on the same
        /// template adds the colours twice.
        /// </summary>
        private static void ApplyDefaultPalette(Template.ChartTemplate template)
        {
            // Palette order is kept, so index 0 of SeriesColorPalette becomes the first palette
            // entry.
            foreach (var chartColor in Template.SeriesColorPalette.Colors)
            {
                template.ColorPalette.Colors.Add(new Template.Settings.PaletteColor { Color = chartColor });
            }
        }


        /// <summary>
        /// TemplateSeries nach Angaben erzeugen
        /// </summary>
        public Template.Settings.SeriesTemplate CreateSeriesTemplate(string displayName, Template.ChartColor? color = null) => new()
        {
            DisplayName = displayName,
            Color = color ?? Template.ChartColor.Default,
        };

        /// <summary>
        /// TemplateSeries nach Angaben erzeugen
        /// </summary>
        public Template.Settings.SeriesTemplate CreateSeriesTemplate(string displayName, int seriesIndex) => new()
        {
            DisplayName = displayName,
            Color = Template.SeriesColorPalette.GetColor(seriesIndex),
        };

        /// <summary>
        /// TemplateSeries mit Farbe aus dem Palettenindex erzeugen
        /// </summary>
        public Template.Settings.SeriesTemplate CreateSeriesTemplate(int seriesIndex) => new()
        {
            Color = Template.SeriesColorPalette.GetColor(seriesIndex)
        };

        /// <summary>
        /// Daten-Paket anlegen
        /// </summary>
        public Data.ChartDataContainer CreateDataContainer() => new();

        /// <summary>
        /// Eine benannte Zeitreihe (Datenserie) im Daten-Paket anlegen
        /// </summary>
        public Data.DataSeries<T> CreateSeries<T>(string name) => new(name);

        /// <summary>
        /// Eine benannte Zeitreihe aus einem bestehenden Array befüllen
        /// </summary>
        public Data.DataSeries<T> CreateSeries<T>(string name, System.Collections.Generic.IEnumerable<T> values) => new(name, values);

#if WINDOWS
        /// <summary>
        /// Ein Diagramm anhand eines Templates, Daten-Paketes und eines Renderers rendern
        /// </summary>
        public void Render(System.Windows.FrameworkElement chartControl,
                           Template.ChartTemplate template,
                           Data.ChartDataContainer data,
                           IChartRenderer renderer,
                           bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(chartControl);
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(data);
            ArgumentNullException.ThrowIfNull(renderer);
            // Template validation runs before the renderer is called, so an invalid template
            // throws here instead of inside renderer code.
            ValidateTemplate(template);
            renderer.Render(chartControl, template, data, strictDataMatching);
        }

        /// <summary>
        /// Rendert ein Diagramm direkt aus einer geladenen ChartContainerFile.
        /// </summary>
        public void Render(System.Windows.FrameworkElement chartControl,
                           ChartContainerFile container,
                           IChartRenderer renderer,
                           bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(container);
            // Template and Data are passed on as they are; a null in either is caught by the null
            // checks of the core Render overload.
            Render(chartControl, container.Template, container.Data, renderer, strictDataMatching);
        }

        /// <summary>
        /// Ein Diagramm anhand eines Template und Daten (als JSON) und eines Renderers rendern
        /// </summary>
        public void Render(System.Windows.FrameworkElement chartControl,
                           string templateJson,
                           string dataJson,
                           IChartRenderer renderer,
                           bool strictDataMatching = false)
        {
            // The null check on chartControl is left to the core Render overload, which runs only
            // after both JSON strings are deserialized.
            ArgumentNullException.ThrowIfNull(renderer, nameof(renderer));
            ArgumentException.ThrowIfNullOrWhiteSpace(templateJson, nameof(templateJson));
            ArgumentException.ThrowIfNullOrWhiteSpace(dataJson, nameof(dataJson));

            // Template is parsed before data; malformed template JSON throws before the data JSON
            // is read.
            var template = ChartTemplateSerializer.Deserialize(templateJson);
            var data = ChartDataSerializer.Deserialize(dataJson);

            Render(chartControl, template, data, renderer, strictDataMatching);
        }

        /// <summary>
        /// Ein Diagramm anhand eines Template (als Stream) und Daten (als Stream) und eines Renderers rendern
        /// </summary>
        public void Render(System.Windows.FrameworkElement chartControl,
                           System.IO.Stream templateStream,
                           System.IO.Stream dataStream,
                           IChartRenderer renderer,
                           bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer, nameof(renderer));
            ArgumentNullException.ThrowIfNull(templateStream, nameof(templateStream));
            ArgumentNullException.ThrowIfNull(dataStream, nameof(dataStream));

            var template = ChartTemplateSerializer.Deserialize(templateStream);
            var data = ChartDataSerializer.Deserialize(dataStream);

            Render(chartControl, template, data, renderer, strictDataMatching);
        }

        /// <summary>
        /// Ein Diagramm anhand eines Templates und Daten von der Festplatte und eines Renderers rendern.
        /// Beide Dateien müssen im JSON-Format vorliegen.
        /// </summary>
        public void RenderFromFiles(System.Windows.FrameworkElement chartControl,
                                    string templateFilePath,
                                    string dataFilePath,
                                    IChartRenderer renderer,
                                    bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer, nameof(renderer));
            ArgumentException.ThrowIfNullOrWhiteSpace(templateFilePath, nameof(templateFilePath));
            ArgumentException.ThrowIfNullOrWhiteSpace(dataFilePath, nameof(dataFilePath));

            Template.ChartTemplate template;
            Data.ChartDataContainer data;

            // Each file is closed right after it is parsed, so neither is held open during
            // rendering.
            using (var templateStream = System.IO.File.OpenRead(templateFilePath))
                template = ChartTemplateSerializer.Deserialize(templateStream);

            using (var dataStream = System.IO.File.OpenRead(dataFilePath))
                data = ChartDataSerializer.Deserialize(dataStream);

            Render(chartControl, template, data, renderer, strictDataMatching);
        }

        /// <summary>
        /// Rendert eine geladene ChartContainerFile und wählt den Renderer über dessen hinterlegten Namen aus.
        /// </summary>
        public void Render(System.Windows.FrameworkElement chartControl,
                           ChartContainerFile container,
                           System.Collections.Generic.IEnumerable<IChartRenderer> renderers,
                           bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(renderers);

            // The first renderer whose DisplayName equals the stored name wins, compared ordinally
            // and case-sensitively; duplicates after it are ignored, and no match throws
            // InvalidOperationException.
            var renderer = System.Linq.Enumerable.FirstOrDefault(renderers,
                r => r.DisplayName == container.RendererName)
                ?? throw new InvalidOperationException(
                    $"Kein Renderer mit dem Namen '{container.RendererName}' gefunden.");

            Render(chartControl, container.Template, container.Data, renderer, strictDataMatching);
        }




        // ================================================================
        // ExportAsPng
        // ================================================================

        /// <summary>
        /// Ein Diagramm als PNG-Datei exportieren. Das Template und die Daten werden direkt übergeben.
        /// </summary>
        public void RenderAsPng(string filePath,
                                Template.ChartTemplate template,
                                Data.ChartDataContainer data,
                                IChartRenderer renderer,
                                ChartExportSize size = ChartExportSize.Medium_1280x800,
                                int? customWidth = null,
                                int? customHeight = null,
                                bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer, nameof(renderer));
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(data);

            // A bad custom size fails here, before RenderAsPngCore builds any control.
            var (width, height) = ResolveExportSize(size, customWidth, customHeight);
            RenderAsPngCore(filePath, template, data, renderer, width, height, strictDataMatching);
        }

        /// <summary>
        /// Rendert eine geladene ChartContainerFile als PNG und wählt den Renderer über dessen hinterlegten Namen aus.
        /// </summary>
        public void RenderAsPng(string filePath,
                                ChartContainerFile container,
                                System.Collections.Generic.IEnumerable<IChartRenderer> renderers,
                                ChartExportSize size = ChartExportSize.Medium_1280x800,
                                int? customWidth = null,
                                int? customHeight = null,
                                bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(renderers);

            // Same lookup as in Render: first exact DisplayName match, otherwise
            // InvalidOperationException before any size is resolved.
            var renderer = System.Linq.Enumerable.FirstOrDefault(renderers,
                r => r.DisplayName == container.RendererName)
                ?? throw new InvalidOperationException(
                    $"Kein Renderer mit dem Namen '{container.RendererName}' gefunden.");

            var (width, height) = ResolveExportSize(size, customWidth, customHeight);
            RenderAsPngCore(filePath, container.Template, container.Data, renderer, width, height, strictDataMatching);
        }

        /// <summary>Exportiert direkt aus einer geladenen ChartContainerFile (als PNG).</summary>
        public void RenderAsPng(string filePath,
                                ChartContainerFile container,
                                IChartRenderer renderer,
                                ChartExportSize size = ChartExportSize.Medium_1280x800,
                                int? customWidth = null,
                                int? customHeight = null,
                                bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(renderer);
            // Size is resolved before rendering so an invalid custom size throws before a control
            // is created.
            var (width, height) = ResolveExportSize(size, customWidth, customHeight);
            RenderAsPngCore(filePath, container.Template, container.Data, renderer, width, height, strictDataMatching);
        }

        /// <summary>
        /// Ein Diagramm als PNG-Datei exportieren.
        /// Das Template und die Daten müssen im JSON-Format vorliegen.
        /// </summary>
        public void RenderAsPng(string filePath,
                                string templateJson,
                                string dataJson,
                                IChartRenderer renderer,
                                ChartExportSize size = ChartExportSize.Medium_1280x800,
                                int? customWidth = null,
                                int? customHeight = null,
                                bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer, nameof(renderer));
            ArgumentException.ThrowIfNullOrWhiteSpace(templateJson, nameof(templateJson));
            ArgumentException.ThrowIfNullOrWhiteSpace(dataJson, nameof(dataJson));

            var template = ChartTemplateSerializer.Deserialize(templateJson);
            var data = ChartDataSerializer.Deserialize(dataJson);

            var (width, height) = ResolveExportSize(size, customWidth, customHeight);
            RenderAsPngCore(filePath, template, data, renderer, width, height, strictDataMatching);
        }

        /// <summary>
        /// Ein Diagramm als PNG-Datei exportieren.
        /// Das Template und die Daten müssen in Stream vorliegen.
        /// </summary>
        public void RenderAsPng(string filePath,
                                System.IO.Stream templateStream,
                                System.IO.Stream dataStream,
                                IChartRenderer renderer,
                                ChartExportSize size = ChartExportSize.Medium_1280x800,
                                int? customWidth = null,
                                int? customHeight = null,
                                bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer, nameof(renderer));
            ArgumentNullException.ThrowIfNull(templateStream, nameof(templateStream));
            ArgumentNullException.ThrowIfNull(dataStream, nameof(dataStream));

            var template = ChartTemplateSerializer.Deserialize(templateStream);
            var data = ChartDataSerializer.Deserialize(dataStream);

            var (width, height) = ResolveExportSize(size, customWidth, customHeight);
            RenderAsPngCore(filePath, template, data, renderer, width, height, strictDataMatching);
        }

        /// <summary>
        /// Ein Diagramm als PNG-Datei exportieren.
        /// Das Template und die Daten müssen vom Dateisystem bereitgestellt werden.
        /// </summary>
        public void RenderFromFilesAsPng(string filePath,
                                         string templateFilePath,
                                         string dataFilePath,
                                         IChartRenderer renderer,
                                         ChartExportSize size = ChartExportSize.Medium_1280x800,
                                         int? customWidth = null,
                                         int? customHeight = null,
                                         bool strictDataMatching = false)
        {
            ArgumentNullException.ThrowIfNull(renderer, nameof(renderer));
            ArgumentException.ThrowIfNullOrWhiteSpace(templateFilePath, nameof(templateFilePath));
            ArgumentException.ThrowIfNullOrWhiteSpace(dataFilePath, nameof(dataFilePath));

            Template.ChartTemplate template;
            Data.ChartDataContainer data;

            using (var templateStream = System.IO.File.OpenRead(templateFilePath))
                template = ChartTemplateSerializer.Deserialize(templateStream);

            using (var dataStream = System.IO.File.OpenRead(dataFilePath))
                data = ChartDataSerializer.Deserialize(dataStream);

            var (width, height) = ResolveExportSize(size, customWidth, customHeight);
            RenderAsPngCore(filePath, template, data, renderer, width, height, strictDataMatching);
        }

        // ----------------------------------------------------------------
        // PNG-Kern
        // ----------------------------------------------------------------

        private void RenderAsPngCore(string filePath,
                                     Template.ChartTemplate template,
                                     Data.ChartDataContainer data,
                                     IChartRenderer renderer,
                                     int width,
                                     int height,
                                     bool strictDataMatching)
        {
            // The file path is checked only here, after any JSON or files have already been parsed
            // by the public overloads.
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath, nameof(filePath));

            // Validation runs before a control is created, so an invalid template throws
            // InvalidOperationException without touching the renderer.
            ValidateTemplate(template);

            // Frisches WPF-Control für den Export erzeugen – so bleibt das
            // angezeigte UI unberührt
            var exportControl = renderer.CreateChartControl();

            // The control must be rendered before export; ExportToPng receives the freshly built
            // control, never the one on screen.
            renderer.Render(exportControl, template, data, strictDataMatching);

            renderer.ExportToPng(exportControl, filePath, width, height);
        }
#endif

        // ================================================================
        // Größenauflösung
        // ================================================================

        private const int MaxExportDimension = 16384; // Sicherheitslimit

        /// <summary>
        /// Maps a preset to pixel dimensions, e.g. Large_1920x1200 gives (1920, 1200); an enum
        /// value not listed throws ArgumentOutOfRangeException.
        /// </summary>
        private static (int Width, int Height) ResolveExportSize(
            ChartExportSize size,
            int? customWidth,
            int? customHeight)
        {
            // Preset sizes ignore customWidth and customHeight completely; only Custom reads them.
            return size switch
            {
                ChartExportSize.Small_640x400 => (640, 400),
                ChartExportSize.Medium_1280x800 => (1280, 800),
                ChartExportSize.Large_1920x1200 => (1920, 1200),
                ChartExportSize.ExtraLarge_2560x1600 => (2560, 1600),
                ChartExportSize.Custom => ResolveCustomSize(customWidth, customHeight),
                _ => throw new ArgumentOutOfRangeException(nameof(size))
            };
        }

        private static (int, int) ResolveCustomSize(int? width, int? height)
        {
            // Width and height are both required for Custom; they are checked before range so a
            // missing value gives ArgumentException, not ArgumentOutOfRangeException.
            if (width is null)
                throw new ArgumentException("customWidth is required for ChartExportSize.Custom.", "customWidth");
            if (height is null)
                throw new ArgumentException("customHeight is required for ChartExportSize.Custom.", "customHeight");
            // Custom sizes must lie in 1..16384 px per side; e.g. 0 or 20000 throws, 16384 passes.
            if (width.Value <= 0 || width.Value > MaxExportDimension)
                throw new ArgumentOutOfRangeException("customWidth",
                    $"Breite muss zwischen 1 und {MaxExportDimension} px liegen.");
            if (height.Value <= 0 || height.Value > MaxExportDimension)
                throw new ArgumentOutOfRangeException("customHeight",
                    $"Höhe muss zwischen 1 und {MaxExportDimension} px liegen.");
            return (width.Value, height.Value);
        }

        // ================================================================
        // ContainerFile I/O
        // ================================================================

#if WINDOWS
        /// <summary>
        /// Erstellt eine neue ChartContainerFile aus einem Template, einem Datenpaket und einem Renderer.
        /// </summary>
        public ChartContainerFile CreateContainerFile(
            Template.ChartTemplate template,
            Data.ChartDataContainer data,
            IChartRenderer renderer)
        {
            ArgumentNullException.ThrowIfNull(renderer);
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(data);

            ValidateTemplate(template);
            // The renderer is kept only by its DisplayName; it must match a renderer available at
            // load time for name-based rendering to work.
            return ChartContainerFile.Create(template, data, renderer.DisplayName);
        }
#endif

        /// <summary>
        /// Erstellt eine neue ChartContainerFile aus einem Template, einem Datenpaket und einem Renderernamen.
        /// </summary>
        public ChartContainerFile CreateContainerFile(
            Template.ChartTemplate template,
            Data.ChartDataContainer data,
            string rendererName)
        {
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(data);

            ValidateTemplate(template);
            // rendererName is passed unchecked; a null or empty name is stored as given.
            return ChartContainerFile.Create(template, data, rendererName);
        }

#if WINDOWS
        /// <summary>Speichert ein Template + Daten + Renderer-Name als Chart Container File.</summary>
        public void SaveContainerFile(string filePath,
                                      Template.ChartTemplate template,
                                      Data.ChartDataContainer data,
                                      IChartRenderer renderer) =>
            CreateContainerFile(template, data, renderer).Save(filePath);
#endif

        /// <summary>Speichert ein Template + Daten + Renderer-Name als Chart Container File.</summary>
        public void SaveContainerFile(string filePath,
                                      Template.ChartTemplate template,
                                      Data.ChartDataContainer data,
                                      string rendererName) =>
            CreateContainerFile(template, data, rendererName).Save(filePath);

#if WINDOWS
        /// <summary>Serialisiert Template + Daten + Renderer-Name in einen übergebenen Stream.</summary>
        public void SaveContainerFile(System.IO.Stream stream,
                                      Template.ChartTemplate template,
                                      Data.ChartDataContainer data,
                                      IChartRenderer renderer) =>
            CreateContainerFile(template, data, renderer).Save(stream);
#endif

        /// <summary>Serialisiert Template + Daten + Renderer-Name in einen übergebenen Stream.</summary>
        public void SaveContainerFile(System.IO.Stream stream,
                                      Template.ChartTemplate template,
                                      Data.ChartDataContainer data,
                                      string rendererName) =>
            CreateContainerFile(template, data, rendererName).Save(stream);

        /// <summary>Lädt eine Chart Container File (ein Container pro Datei) anhand des als Parameter übergebenen Dateipfades.</summary>
        public ChartContainerFile LoadContainerFile(string filePath) => ChartContainerFile.Load(filePath);

        /// <summary>Lädt eine Chart Container File (ein Container pro Datei) anhand des übergebenen Streams.</summary>
        public ChartContainerFile LoadContainerFile(System.IO.Stream stream) => ChartContainerFile.Load(stream);

        /// <summary>Lädt ein Template aus einem JSON-String.</summary>
        public Template.ChartTemplate LoadTemplate(string json)
        {
            // Only null is rejected; empty or whitespace JSON goes to the deserializer.
            ArgumentNullException.ThrowIfNull(json);
            return ChartTemplateSerializer.Deserialize(json);
        }

        // ================================================================
        // Data I/O
        // ================================================================

        /// <summary>
        /// Exportiert ein ChartDataContainer als JSON-String , gemäß dem nativen Format.
        /// </summary>
        public string ExportNativeJson(Data.ChartDataContainer container)
        {
            ArgumentNullException.ThrowIfNull(container);
            return ChartDataSerializer.Serialize(container);
        }

        /// <summary>
        /// Exportiert ein ChartDataContainer in eine Datei im nativen JSON-Format.
        /// </summary>
        public void ExportNativeJson(Data.ChartDataContainer container, string filePath)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
            // Writes UTF-8 and replaces any existing file at filePath.
            System.IO.File.WriteAllText(filePath,
                ChartDataSerializer.Serialize(container),
                System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Exportiert ein ChartDataContainer direkt in einen Stream im nativen JSON-Format.
        /// </summary>
        public void ExportNativeJson(Data.ChartDataContainer container, System.IO.Stream stream)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(stream);
            // The whole JSON is encoded in memory, then written in one call; the stream position
            // is not reset and the stream is not flushed or closed.
            var bytes = System.Text.Encoding.UTF8.GetBytes(ChartDataSerializer.Serialize(container));
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Exportiert ein ChartDataContainer als Task in eine Datei im nativen JSON-Format.
        /// Asynchron – kein UI-Freeze.
        /// </summary>
        public System.Threading.Tasks.Task ExportNativeJsonAsync(Data.ChartDataContainer container,
                                                                  string filePath,
                                                                  System.Threading.CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
            // The token only stops the task from starting; once running, the file write runs to
            // completion.
            return System.Threading.Tasks.Task.Run(() => ExportNativeJson(container, filePath), ct);
        }

        /// <summary>
        /// Exportiert ein ChartDataContainer als Task direkt in einen Stream im nativen JSON-Format.
        /// Asynchron – kein UI-Freeze.
        /// </summary>
        public System.Threading.Tasks.Task ExportNativeJsonAsync(Data.ChartDataContainer container,
                                                                  System.IO.Stream stream,
                                                                  System.Threading.CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(stream);
            return System.Threading.Tasks.Task.Run(() => ExportNativeJson(container, stream), ct);
        }

        /// <summary>
        /// Exportiert ein ChartDataContainer in eine Datei im Office-App-Datenformat (*.oax).
        /// Kompatibel mit <see cref="ImportDataAsync"/>.
        /// </summary>
        public void ExportOaxJson(Data.ChartDataContainer container,
                                     string filePath,
                                     IProgress<int>? progress = null)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
            // FileMode.Create truncates an existing file, so a failing export leaves a partial or
            // empty file at filePath.
            using var stream = new System.IO.FileStream(
                filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            OaxJsonImporter.Export(container, stream, progress, default);
        }

        /// <summary>
        /// Exportiert ein ChartDataContainer direkt in einen Stream im Office-App-Datenformat (*.oax).
        /// </summary>
        public void ExportOaxJson(Data.ChartDataContainer container,
                                     System.IO.Stream stream,
                                     IProgress<int>? progress = null)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(stream);
            OaxJsonImporter.Export(container, stream, progress, default);
        }

        /// <summary>
        /// Exportiert ein ChartDataContainer als Task in eine Datei im Office-App-Datenformat (*.oax).
        /// Asynchron – kein UI-Freeze.
        /// </summary>
        public async System.Threading.Tasks.Task ExportOaxJsonAsync(Data.ChartDataContainer container,
                                                                      string filePath,
                                                                      IProgress<int>? progress = null,
                                                                      System.Threading.CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
            // The file stream is disposed after the awaited export finishes, including on
            // cancellation or error.
            using var fs = new System.IO.FileStream(
                filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            await OaxJsonImporter.ExportAsync(container, fs, progress, ct);
        }

        /// <summary>
        /// Exportiert ein ChartDataContainer als Task direkt in einen Stream im Office-App-Datenformat (*.oax).
        /// Asynchron – kein UI-Freeze.
        /// </summary>
        public System.Threading.Tasks.Task ExportOaxJsonAsync(Data.ChartDataContainer container,
                                                                System.IO.Stream stream,
                                                                IProgress<int>? progress = null,
                                                                System.Threading.CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(container);
            ArgumentNullException.ThrowIfNull(stream);
            // The task is returned directly; the caller keeps ownership of the stream and must
            // keep it open until the task completes.
            return OaxJsonImporter.ExportAsync(container, stream, progress, ct);
        }

        /// <summary>
        /// Erstellt aus einem Template-JSON-String und einem ChartContainer-Json-String die *.chrcnt als Datei.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public bool CreateContainerFileFromJson(string templateJson, string dataJson, string targetPath)
        {
            // Writing to a sibling ".tmp" file and moving it over the target means a failed save
            // never leaves a half-written container at targetPath; an existing target is replaced
            // only after a full save.
            var tempPath = targetPath + ".tmp";
            try
            {
                var template = ChartTemplateSerializer.Deserialize(templateJson);
                var data = ChartDataSerializer.Deserialize(dataJson);
                ValidateTemplate(template);
                // Containers built from JSON carry the literal renderer name "unspecified"; the
                // Render and RenderAsPng overloads that pick a renderer by name find none unless a
                // renderer uses that display name.
                var containerFile = ChartContainerFile.Create(template, data, "unspecified");
                containerFile.Save(tempPath);
                // The overwrite flag lets an existing container at targetPath be replaced; without
                // it the move throws and the method returns false although the temp file was
                // complete.
                System.IO.File.Move(tempPath, targetPath, overwrite: true);
                return true;
            }
            catch (Exception)
            {
                // Cleanup failures are swallowed so the method still reports false instead of
                // throwing; if deletion fails, the ".tmp" file stays beside the target.
                try { System.IO.File.Delete(tempPath); } catch { /* ignore */ }
                return false;
            }
        }

        /// <summary>
        /// Erstellt aus einem Template-JSON-Stream und einem ChartContainer-Json-Stream die *.chrcnt als Datei.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public bool CreateContainerFileFromJson(System.IO.Stream templateStream,
                                                System.IO.Stream dataStream,
                                                string targetPath)
        {
            var tempPath = targetPath + ".tmp";
            try
            {
                var template = ChartTemplateSerializer.Deserialize(templateStream);
                var data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);
                var containerFile = ChartContainerFile.Create(template, data, "unspecified" );
                containerFile.Save(tempPath);
                System.IO.File.Move(tempPath, targetPath, overwrite: true);
                return true;
            }
            catch (Exception)
            {
                try { System.IO.File.Delete(tempPath); } catch { /* ignore */ }
                return false;
            }
        }

        /// <summary>
        /// Erstellt aus einem Template-JSON-String und einem ChartContainer-Json-String die *.chrcnt in einen Stream.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public bool CreateContainerFileFromJson(string templateJson,
                                                string dataJson,
                                                System.IO.Stream outputStream)
        {
            // The stream variants catch every exception and return false, so callers lose the
            // reason; a partial write may already be in outputStream because there is no temp-file
            // step here.
            try
            {
                var template = ChartTemplateSerializer.Deserialize(templateJson);
                var data = ChartDataSerializer.Deserialize(dataJson);
                ValidateTemplate(template);
                ChartContainerFile.Create(template, data, "unspecified").Save(outputStream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Erstellt aus einem Template-JSON-Stream und einem ChartContainer-Json-Stream die *.chrcnt im Stream.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public bool CreateContainerFileFromJson(
                                                System.IO.Stream templateStream,
                                                System.IO.Stream dataStream,
                                                System.IO.Stream outputStream)
        {
            try
            {
                var template = ChartTemplateSerializer.Deserialize(templateStream);
                var data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);
                ChartContainerFile.Create(template, data, "unspecified").Save(outputStream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Erstellt aus einer Template-JSON-Datei und einem ChartContainer-Json-String die *.chrcnt als Datei.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public bool CreateContainerFileFromJsonFile(string templateFilePath,
                                                    string dataJson,
                                                    string targetPath)
        {
            var tempPath = targetPath + ".tmp";
            try
            {
                // The template stream is held open until the method returns, including during
                // Save, because of the using declaration.
                using var templateStream = System.IO.File.OpenRead(templateFilePath);
                var template = ChartTemplateSerializer.Deserialize(templateStream);
                var data = ChartDataSerializer.Deserialize(dataJson);
                ValidateTemplate(template);
                var containerFile = ChartContainerFile.Create(template, data, "unspecified");
                containerFile.Save(tempPath);
                System.IO.File.Move(tempPath, targetPath, overwrite: true);
                return true;
            }
            catch (Exception)
            {
                try { System.IO.File.Delete(tempPath); } catch { /* ignore */ }
                return false;
            }
        }

        /// <summary>
        /// Erstellt aus einer Template-JSON-Datei und einem ChartContainer-Json-Stream die *.chrcnt als Datei.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public bool CreateContainerFileFromJsonFile(string templateFilePath,
                                                    System.IO.Stream dataStream,
                                                    string targetPath )
        {
            var tempPath = targetPath + ".tmp";
            try
            {
                using var templateStream = System.IO.File.OpenRead(templateFilePath);
                var template = ChartTemplateSerializer.Deserialize(templateStream);
                var data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);
                var containerFile = ChartContainerFile.Create(template, data, "unspecified");
                containerFile.Save(tempPath);
                System.IO.File.Move(tempPath, targetPath, overwrite: true);
                return true;
            }
            catch (Exception)
            {
                try { System.IO.File.Delete(tempPath); } catch { /* ignore */ }
                return false;
            }
        }

        /// <summary>
        /// Erstellt aus einer Template-JSON-Datei und einem ChartContainer-Json-String die *.chrcnt in einen Stream.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public bool CreateContainerFileFromJsonFile(string templateFilePath,
                                                    string dataJson,
                                                    System.IO.Stream outputStream )
        {
            try
            {
                using var templateStream = System.IO.File.OpenRead(templateFilePath);
                var template = ChartTemplateSerializer.Deserialize(templateStream);
                var data = ChartDataSerializer.Deserialize(dataJson);
                ValidateTemplate(template);
                ChartContainerFile.Create(template, data, "unspecified").Save(outputStream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Erstellt aus einer Template-JSON-Datei und einem ChartContainer-Json-Stream die *.chrcnt im Stream.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public bool CreateContainerFileFromJsonFile(string templateFilePath,
                                                    System.IO.Stream dataStream,
                                                    System.IO.Stream outputStream)
        {
            try
            {
                using var templateStream = System.IO.File.OpenRead(templateFilePath);
                var template = ChartTemplateSerializer.Deserialize(templateStream);
                var data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);
                ChartContainerFile.Create(template, data, "unspecified").Save(outputStream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Erstellt aus einer Template-JSON-Datei und einem ChartContainer-Json-Datei die *.chrcnt als Datei.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public bool CreateContainerFileFromJsonFiles(string templateFilePath,
                                                     string dataFilePath,
                                                     string targetPath)
        {
            var tempPath = targetPath + ".tmp";
            try
            {
                using var templateStream = System.IO.File.OpenRead(templateFilePath);
                var template = ChartTemplateSerializer.Deserialize(templateStream);
                // Both input files stay open through the whole save and are closed only when the
                // method exits.
                using var dataStream = System.IO.File.OpenRead(dataFilePath);
                var data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);
                var containerFile = ChartContainerFile.Create(template, data, "unspecified");
                containerFile.Save(tempPath);
                System.IO.File.Move(tempPath, targetPath, overwrite: true);
                return true;
            }
            catch (Exception)
            {
                try { System.IO.File.Delete(tempPath); } catch { /* ignore */ }
                return false;
            }
        }

        /// <summary>
        /// Erstellt aus einer Template-JSON-Datei und einer ChartContainer-Json-Datei die *.chrcnt im Stream.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public bool CreateContainerFileFromJsonFiles(string templateFilePath,
                                                     string dataFilePath,
                                                     System.IO.Stream outputStream)
        {
            try
            {
                using var templateStream = System.IO.File.OpenRead(templateFilePath);
                var template = ChartTemplateSerializer.Deserialize(templateStream);
                using var dataStream = System.IO.File.OpenRead(dataFilePath);
                var data = ChartDataSerializer.Deserialize(dataStream);
                ValidateTemplate(template);
                ChartContainerFile.Create(template, data, "unspecified").Save(outputStream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Erstellt aus einem Template-JSON-String und einem ChartContainer-Json-String die *.chrcnt als Datei.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public System.Threading.Tasks.Task<bool> CreateContainerFileFromJsonAsync(string templateJson,
                                                                                  string dataJson,
                                                                                  string targetPath,
                                                                                  System.Threading.CancellationToken ct = default)
            => System.Threading.Tasks.Task.Run(() => CreateContainerFileFromJson(templateJson, dataJson, targetPath), ct);

        /// <summary>
        /// Erstellt aus einem Template-JSON-Stream und einem ChartContainer-Json-Stream die *.chrcnt als Datei.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public System.Threading.Tasks.Task<bool> CreateContainerFileFromJsonAsync(
                                                                                  System.IO.Stream templateStream,
                                                                                  System.IO.Stream dataStream,
                                                                                  string targetPath,
                                                                                  System.Threading.CancellationToken ct = default)
            => System.Threading.Tasks.Task.Run(() => CreateContainerFileFromJson(templateStream, dataStream, targetPath), ct);


        /// <summary>
        /// Erstellt aus einer Template-JSON-Datei und einem ChartContainer-Json-String die *.chrcnt als Datei.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public System.Threading.Tasks.Task<bool> CreateContainerFileFromJsonFileAsync(string templateFilePath,
                                                                                      string dataJson,
                                                                                      string targetPath,
                                                                                      System.Threading.CancellationToken ct = default)
            => System.Threading.Tasks.Task.Run(() => CreateContainerFileFromJsonFile(templateFilePath, dataJson, targetPath), ct);

        /// <summary>
        /// Erstellt aus einer Template-JSON-Datei und einem ChartContainer-Json-Stream die *.chrcnt als Datei.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public System.Threading.Tasks.Task<bool> CreateContainerFileFromJsonFileAsync(
                                                                                      string templateFilePath,
                                                                                      System.IO.Stream dataStream,
                                                                                      string targetPath,
                                                                                      System.Threading.CancellationToken ct = default)
            => System.Threading.Tasks.Task.Run(() => CreateContainerFileFromJsonFile(templateFilePath, dataStream, targetPath), ct);

        /// <summary>
        /// Erstellt aus einer Template-JSON-Datei und einem ChartContainer-Json-Datei die *.chrcnt als Datei.
        /// </summary>
        /// <returns>true, wenn erfolgreich</returns>
        public System.Threading.Tasks.Task<bool> CreateContainerFileFromJsonFilesAsync(string templateFilePath,
                                                                                       string dataFilePath,
                                                                                       string targetPath,
                                                                                       System.Threading.CancellationToken ct = default)
            => System.Threading.Tasks.Task.Run(() => CreateContainerFileFromJsonFiles(templateFilePath, dataFilePath, targetPath), ct);

      
        /// <summary>
        /// Importiert Daten aus einer Datei als Task.<br/>
        /// Verwendet den OAX-JSON-Importer, wenn die Datei im *.oax-Format vorliegt;
        /// andernfalls wird das native ChartContainer-JSON-Format gelesen.
        /// </summary>
        /// <param name="filePath">Pfad zur JSON-Datei.</param>
        /// <param name="progress">Optionaler Fortschrittsbericht (0–100).</param>
        /// <param name="ct">Optionales Abbruch-Token.</param>
        public System.Threading.Tasks.Task<Data.ChartDataContainer> ImportDataAsync(
            string filePath,
            IProgress<int>? progress = null,
            System.Threading.CancellationToken ct = default)
        {
            // The format is chosen by file content, not by extension: an *.oax file without the
            // marker near the start goes to the native deserializer.
            if (IsOaxDataFile(filePath))
                return OaxJsonImporter.ImportAsync(filePath, progress, ct);

            return System.Threading.Tasks.Task.Run(() =>
            {
                // The native path has no intermediate steps, so progress jumps from 0 straight to
                // 100; the cancellation token only prevents the task from starting, it does not
                // abort a read already running.
                progress?.Report(0);
                var container = ChartDataSerializer.Deserialize(System.IO.File.ReadAllText(filePath));
                progress?.Report(100);
                return container;
            }, ct);
        }

        /// <summary>
        /// Prüft ob die Datei eine OAX-JSON-Datendatei ist.
        /// Liest nur den Dateianfang da "structureType" ganz am Anfang steht.
        /// </summary>
        private static bool IsOaxDataFile(string filePath)
        {
            // Sniffing is best-effort: a missing, locked or unreadable file yields false here, so
            // the native branch runs and surfaces the real I/O error from ReadAllText instead of
            // this probe.
            try
            {
                using var stream = new System.IO.FileStream(
                    filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read,
                    System.IO.FileShare.Read, bufferSize: 512);
                // Only the first 256 bytes are inspected; a "structureType" key placed later, or
                // split by a multi-byte character at the cut, is not seen and the file is read as
                // native JSON.
                var buf = new byte[256];
                int read = stream.Read(buf);
                // Ordinal substring match on the quoted key, so the value it carries and its
                // position in the object do not matter, only that the key text occurs in the
                // opening bytes.
                return System.Text.Encoding.UTF8.GetString(buf, 0, read).Contains("\"structureType\"", StringComparison.Ordinal);
            }
            catch { return false; }
        }

#if WINDOWS
        // ================================================================
        // Serialize Diagram and Data from the Chart Control
        // ================================================================

        /// <summary>
        /// Extrahiert Template und Daten direkt aus einem gerenderten WPF-Chart-Control.
        /// Der Renderer übernimmt die formatspezifische Extraktion.
        /// </summary>
        /// <exception cref="NotSupportedException">Wenn der Renderer diese Funktion nicht unterstützt.</exception>
        public ChartContainerFile CreateContainerFile(System.Windows.FrameworkElement chartControl, IChartRenderer renderer)
        {
            ArgumentNullException.ThrowIfNull(chartControl);
            ArgumentNullException.ThrowIfNull(renderer);
            // Extraction is left wholly to the renderer; a renderer without support throws
            // NotSupportedException.
            return renderer.ExtractContainerFile(chartControl);
        }

        /// <summary>
        /// Extrahiert Template und Daten aus einem gerenderten Chart-Control
        /// und speichert sie als Chart Container File.
        /// </summary>
        public void SaveContainerFile(string filePath, System.Windows.FrameworkElement chartControl, IChartRenderer renderer)
            => CreateContainerFile(chartControl, renderer).Save(filePath);

        /// <summary>
        /// Extrahiert Template und Daten aus einem gerenderten Chart-Control
        /// und serialisiert sie in einen Stream.
        /// </summary>
        public void SaveContainerFile(System.IO.Stream stream, System.Windows.FrameworkElement chartControl, IChartRenderer renderer)
            => CreateContainerFile(chartControl, renderer).Save(stream);
#endif

        // ================================================================
        // Serie-Anforderungen
        // ================================================================

        private static readonly System.Collections.Generic.IReadOnlyList<Data.SeriesDataType> ArgumentTypes =
        [
            Data.SeriesDataType.Any,
            Data.SeriesDataType.NumberInteger,
            Data.SeriesDataType.NumberFloatingPoint,
            Data.SeriesDataType.DateAndTime,
            Data.SeriesDataType.DateOnly,
            Data.SeriesDataType.TimeOnly
        ];

        /// <summary>
        /// Value series accept TimeSpan but not Any or TimeOnly, unlike argument series, which
        /// accept Any and TimeOnly but not TimeSpan.
        /// </summary>
        private static readonly System.Collections.Generic.IReadOnlyList<Data.SeriesDataType> ValueTypes =
        [
            Data.SeriesDataType.NumberInteger,
            Data.SeriesDataType.NumberFloatingPoint,
            Data.SeriesDataType.DateAndTime,
            Data.SeriesDataType.DateOnly,
            Data.SeriesDataType.TimeSpan
        ];

        /// <summary>
        /// Gibt die Liste der Serien zurück, die das angegebene Template zum Rendern erwartet.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<ChartSeriesRequirement> GetRequiredSeries(
            Template.ChartTemplate template)
        {
            ArgumentNullException.ThrowIfNull(template);

            var result = new System.Collections.Generic.List<ChartSeriesRequirement>();

            // The argument series is required only when the template names one; an empty name adds
            // no requirement.
            if (!string.IsNullOrEmpty(template.ArgumentDataSeriesName))
            {
                result.Add(new ChartSeriesRequirement(
                    template.ArgumentDataSeriesName,
                    ChartSeriesRole.Argument,
                    ArgumentTypes));
            }

            foreach (var series in template.Series)
            {
                // A series is matched by DataSeriesName, falling back to DisplayName; e.g.
                // DataSeriesName "" and DisplayName "Umsatz" requires a data series "Umsatz".
                var name = string.IsNullOrEmpty(series.DataSeriesName)
                    ? series.DisplayName
                    : series.DataSeriesName;

                // Series with neither name add no requirement; duplicate names are listed once per
                // template series.
                if (!string.IsNullOrEmpty(name))
                    result.Add(new ChartSeriesRequirement(name, ChartSeriesRole.Value, ValueTypes));
            }

            return result;
        }

        /// <summary>
        /// Prüft ob das angegebene Datenpaket alle Serien enthält,
        /// die das Template zum Rendern erwartet.
        /// </summary>
        /// <exception cref="ChartDataMismatchException">
        /// Wenn mindestens eine erwartete Serie im Datenpaket fehlt.
        /// </exception>
        public bool CheckDataCompatibility(Template.ChartTemplate template, Data.ChartDataContainer data)
        {
            ArgumentNullException.ThrowIfNull(template);
            ArgumentNullException.ThrowIfNull(data);

            // All missing names are collected first so a single exception lists every gap instead
            // of only the first.
            var missing = new System.Collections.Generic.List<string>();

            // Argument-Serie
            if (!string.IsNullOrEmpty(template.ArgumentDataSeriesName) &&
                !data.ContainsSeries(template.ArgumentDataSeriesName))
                missing.Add($"X-Achse: \"{template.ArgumentDataSeriesName}\"");

            // Wert-Serien
            foreach (var series in template.Series)
            {
                var serieName = string.IsNullOrEmpty(series.DataSeriesName)
                    ? series.DisplayName
                    : series.DataSeriesName;

                if (!string.IsNullOrEmpty(serieName) && !data.ContainsSeries(serieName))
                    missing.Add($"Serie: \"{serieName}\"");
            }

            // The method never returns false; a mismatch is always reported by
            // ChartDataMismatchException.
            if (missing.Count > 0)
                throw new ChartDataMismatchException(missing);

            return true;
        }

        /// <summary>
        /// Shared gate for render, export and container creation; all validation errors are joined,
        /// one per line, into the exception message.
        /// </summary>
        private static void ValidateTemplate(Template.ChartTemplate template)
        {
            // ChartValidator.Validate is expected to return a result with IsValid and Errors, as
            // used below.
            var result = Engine.ChartValidator.Validate(template);
            if (!result.IsValid)
                throw new InvalidOperationException(
                    $"Das ChartTemplate ist ungültig:\n{string.Join("\n", result.Errors)}");
        }

    }
}
