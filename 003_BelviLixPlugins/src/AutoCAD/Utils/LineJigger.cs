/*
 * Rubber-bands a single Line from its fixed start point to the cursor during an editor drag. The
 * drag calls Sampler to read the cursor point, and when Sampler reports OK, it calls Update to
 * move the line's end point there. The endPoint field carries the point between the two calls. The
 * caller owns the Line and decides whether to add it to the drawing.
 */
using System;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    public class LineJigger : EntityJig
    {
        private Point3d endPoint;

        /// <summary>
        /// Returns the Line entity being jigged.
        /// </summary>
        public Line LineEntity
        {
            get { return (Line)Entity; }
        }

        /// <summary>
        /// Creates a new instance of the LineJigger class.
        /// </summary>
        public LineJigger(Line ent) : base(ent)
        {
        }

        /// <summary>
        /// This method is called after sampler() returns a good value,
        /// in order to update the properties of the entity that is being jigged.
        /// </summary>
        protected override bool Update()
        {
            (this.Entity as Line).EndPoint = endPoint;
            return true;
        }

        /// <summary>
        /// This method is called May be more than once to retrieve values we need to create the line entity.
        /// </summary>
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOpts = new JigPromptPointOptions("\nNext point:");
            // Using the line's start as the base point draws the rubber band from it.
            jigOpts.BasePoint = (this.Entity as Line).StartPoint;
            jigOpts.UseBasePoint = true;
			// Accepting a null or blank response lets Enter or space end the drag with status
			// None, which PolygonDraw treats as closing the outline.
			jigOpts.UserInputControls = UserInputControls.GovernedByOrthoMode | UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates | UserInputControls.AnyBlankTerminatesInput | UserInputControls.InitialBlankTerminatesInput | UserInputControls.GovernedByUCSDetect | UserInputControls.UseBasePointElevation;
            PromptPointResult PPR = prompts.AcquirePoint(jigOpts);

            // Check cancel
            if (PPR.Status == PromptStatus.Cancel)
            {
                return SamplerStatus.Cancel;
            }
            else if (PPR.Value.Equals(endPoint))
            {
                // An unchanged point reports NoChange, so the line is not redrawn; endPoint starts
                // at the default origin, so a first point at the origin also reports NoChange.
                return SamplerStatus.NoChange;
            }
            else
            {
                endPoint = PPR.Value;
                return SamplerStatus.OK;
            }
        }
    }
}
