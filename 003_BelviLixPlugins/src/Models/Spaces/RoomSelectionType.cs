namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// How a room is selected in the drawing.
    /// </summary>
    public enum RoomSelectionType
    {
        /// <summary>No room area is selected.</summary>
        SPACENOTSELECT,

        /// <summary>The room is a rectangle given by two corners.</summary>
        RECTANGULARAREASELECT,

        /// <summary>The room is a polygon drawn by the user.</summary>
        POLYGONSELECT,

        /// <summary>The room is given by picking its products.</summary>
        ByPick,
    }
}
