namespace HTMLReport_Core
{
    /// <summary>
    /// Tile element, represents a tile that can be displayed in a tile grid
    /// </summary>
    public class Tile : FilledElement
    {
        /// <summary>
        /// Each constructor adds a title div first, so the title always precedes any added content.
        /// </summary>
        protected override string Name => "div";

        /// <summary>
        /// Simple Tile, will take an aspect ratio of 1:1, it is bad practice to use this, and rather use a TileGrid
        /// </summary>
        /// <param name="psTitle">Title of the Tile</param>
        public Tile(string psTitle)
        {
            AddAttribute(new ClassAttribute("tile"));
            // With false the new Div is returned, so the class lands on the title, not the tile.
            AddElement(new Div(psTitle), false)
                .AddAttribute(new ClassAttribute("tile-title"));
        }

        /// <summary>
        /// Simple Tile, will take an aspect ratio of 1:1, but will give a border from padding and set color (css <code>background-color: {SetColor}; padding: {SetPadding}</code>), it is bad practice to use this uncombined with a TileGrid
        /// </summary>
        /// <param name="psTitle">Title of the Tile</param>
        /// <param name="psColor">RGB or hex value to color background, these can be found using the color-Tag</param>
        public Tile(string psTitle, string psColor, int piPadding = 0)
        {
            // The padding is written without a unit, e.g. "padding: 5".
            AddAttribute(new StyleAttribute($"background-color: {psColor}; padding: {piPadding}"));
            AddAttribute(new ClassAttribute("tile"));
            AddElement(new Div(psTitle), false)
                .AddAttribute(new ClassAttribute("tile-title"));
        }

        /// <summary>
        /// Simple Tile, will give a border from padding and set color (css <code>background-color: {SetColor}; width: {piWidth}px, height: {RelativeHeight}px; padding: {SetPadding}</code>), it is bad practice to use this uncombined with a TileGrid
        /// </summary>
        /// <param name="psTitle">Title of the Tile</param>
        /// <param name="piWidth">Width of the Tile</param>
        /// <param name="piHeight">Height of the Tile</param>
        /// <param name="psColor">RGB or hex value to color background, these can be found using the color-Tag</param>
        public Tile(string psTitle, int piWidth, int piHeight, string psColor, int piPadding = 0)
        {
            // Width and height are written in px, as the summary states.
            AddAttribute(new StyleAttribute($"width: {piWidth}px; height: {piHeight}px; background-color: {psColor}; padding: {piPadding}"));
            AddAttribute(new ClassAttribute("tile"));
            AddElement(new Div(psTitle), false)
                .AddAttribute(new ClassAttribute("tile-title"));
        }

        /// <summary>
        /// Simple Tile with a set width and height (css <code>width: {SetWidth}; height: {SetHeight}</code>), it is bad practice to use this uncombined with a TileGrid
        /// </summary>
        /// <param name="psTitle">Title of the Tile</param>
        /// <param name="piWidth">Width of the Tile [css unit!]</param>
        /// <param name="piHeight">Height of the Tile [css unit!]</param>
        public Tile(string psTitle, string piWidth, string piHeight)
        {
            // Width and height strings are inserted verbatim and must carry their own CSS unit.
            AddAttribute(new StyleAttribute($"width: {piWidth}; height: {piHeight}"));
            AddAttribute(new ClassAttribute("tile"));
            AddElement(new Div(psTitle), false)
                .AddAttribute(new ClassAttribute("tile-title"));
        }

        /// <summary>
        /// Simple Tile with a set height (css <code>height: {SetHeight}</code>), it is bad practice to use this uncombined with a TileGrid
        /// </summary>
        /// <param name="psTitle">Title of the Tile</param>
        /// <param name="piHeight">Height of the Tile [css unit!]</param>
        public Tile(string psTitle, string piHeight)
        {
            // The height string must include its unit, e.g. "50%".
            AddAttribute(new StyleAttribute($"height: {piHeight}"));
            AddAttribute(new ClassAttribute("tile"));
            AddElement(new Div(psTitle), false)
                .AddAttribute(new ClassAttribute("tile-title"));
        }

        /// <summary>
        /// Adds an Element that shall be displayed within the Tile
        /// </summary>
        public Tile AddElement(BaseHtmlElement poElement)
        {
            // Each element gets its own wrapper div with the class "tile-item", added after the
            // title.
            AddElement(new Div(), false)
                .AddElement(poElement)
                .AddAttribute(new ClassAttribute("tile-item"));
            return this;
        }
    }
}
