/*
 * Moves, rotates or re-bases a set of entities with a drag-style jig. Jiggler's Sampler switches
 * between move, rotate and base-point prompts by keyword, WorldDraw previews the result, and
 * TransformEntities applies the same matrix to the entities.
 */
#region Namespaces
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
#endregion

namespace BelviLix.Plugins.AutoCAD.Utils
{
    /// <summary>
    /// Drag jig over a list of entities with three modes picked by keyword. The preview and the
    /// final transform both move basePointBeforeSelection to displacementPoint, then rotate by
    /// rotationAngle about the UCS Z axis through displacementPoint.
    /// </summary>
    public class Jiggler : DrawJig
    {
        #region Variables

        /// <summary>
        /// Values start at 1, so the default enum value 0 is none of them, and Sampler returns
        /// NoChange for it.
        /// </summary>
        public enum JigglerAction { JigglerActionMove = 1, JigglerActionRotate, JigglerActionBasePoint }

        private List<Entity> entitiesList = new List<Entity>();
        private JigglerAction jigglerAction = JigglerAction.JigglerActionMove;
        /// <summary>
        /// Angle in radians from the rotate prompt; applied only while rotationDone is false.
        /// </summary>
        private double rotationAngle = 0;

        private Autodesk.AutoCAD.Geometry.Point3d displacementPoint = new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0);

        /// <summary>
        /// Flags the caller reads through the properties to tell which prompt the last input
        /// answered. Keyword switches reset them.
        /// </summary>
        private bool positionSelected = false, rotationSelected = false, rotationDone = false;

        private bool basePointSelected = false;
        /// <summary>
        /// Start of the displacement vector. Set by the constructor and replaced by a pick in
        /// base-point mode.
        /// </summary>
        private Autodesk.AutoCAD.Geometry.Point3d basePointBeforeSelection = new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0);

        #endregion


        #region Constructors
        /// <summary>
        /// The base point is stored as given, while the displacement point is transformed by the
        /// current UCS. Under a non-world UCS the two differ, so the first preview is already
        /// offset by that difference.
        /// </summary>
        public Jiggler(Autodesk.AutoCAD.Geometry.Point3d startPoint)
        {
            basePointBeforeSelection = startPoint;
            this.displacementPoint = startPoint.TransformBy(this.UCS);          
        }
        #endregion


        #region Properties

        /// <summary>
        /// The setter lets the caller clear the flag between jig runs.
        /// </summary>
        public bool IsPositionSelected
        {
            get { return positionSelected; }
            set { positionSelected = value; }
        }

        public bool IsRotationSelected
        {
            get { return rotationSelected; }
        }

        public bool IsBasePointSelected
        {
            get { return basePointSelected; }
        }

        public JigglerAction JigAction
        {
            set { jigglerAction = value; }
            get { return jigglerAction; }
        }

        /// <summary>
        /// Read again from the active document's editor on every access, so a UCS change during the
        /// jig shows up in the next draw.
        /// </summary>
        private Autodesk.AutoCAD.Geometry.Matrix3d UCS
        {
            get
            {
                return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            }
        }
        #endregion

        #region Functions


        /// <summary>
        /// Entities are drawn and later transformed as they are; the jig does not open or copy
        /// them.
        /// </summary>
        public void AddEntity(Entity ent)
        {
            entitiesList.Add(ent);
        }

        public void ClearEntities()
        {
            entitiesList.Clear();
        }

        // Moves the selected entities when the selection process is completed:
        public void TransformEntities()
        {
            // Builds the same matrix as WorldDraw. The rotation is added only on the first call
            // after a rotate sample, and rotationDone then keeps any later call from rotating
            // again.
            Autodesk.AutoCAD.Geometry.Matrix3d dispMatrix = Autodesk.AutoCAD.Geometry.Matrix3d.Displacement(basePointBeforeSelection.GetVectorTo(displacementPoint));

            if (!rotationDone)
            {
                Autodesk.AutoCAD.Geometry.Matrix3d rotMatrix = Autodesk.AutoCAD.Geometry.Matrix3d.Rotation(rotationAngle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis.TransformBy(UCS), displacementPoint);
                // PostMultiplyBy applies the displacement first and the rotation second, so
                // entities land on displacementPoint and then turn about it.
                dispMatrix = rotMatrix.PostMultiplyBy(dispMatrix);
                rotationDone = true;
            }

            // The entities are transformed by a new matrix rebuilt from the same 16 values.
            double[] matrixValues = dispMatrix.ToArray();

            Autodesk.AutoCAD.Geometry.Matrix3d dispMatrixCopy = new Autodesk.AutoCAD.Geometry.Matrix3d(matrixValues);

            foreach (Entity ent in entitiesList)
            {
                ent.TransformBy(dispMatrixCopy);
            }

        }
        #endregion


        #region Overrides

        // DRAW FUNCTIONS
        protected override bool WorldDraw(Autodesk.AutoCAD.GraphicsInterface.WorldDraw draw)
        {
            // Nothing is drawn in base-point mode, so the entities vanish from the preview while
            // the new base point is picked.
            if (jigglerAction != JigglerAction.JigglerActionBasePoint)
            {
                Autodesk.AutoCAD.Geometry.Matrix3d dispMatrix = Autodesk.AutoCAD.Geometry.Matrix3d.Displacement(basePointBeforeSelection.GetVectorTo(displacementPoint));

                Autodesk.AutoCAD.GraphicsInterface.WorldGeometry wg = draw.Geometry;

                if (jigglerAction != JigglerAction.JigglerActionBasePoint && !rotationDone)
                {
                    // The rotation stays in the preview until TransformEntities sets rotationDone;
                    // each rotate sample clears that flag again.
                    Autodesk.AutoCAD.Geometry.Matrix3d rotMatrix = Autodesk.AutoCAD.Geometry.Matrix3d.Rotation(rotationAngle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis.TransformBy(UCS), displacementPoint);
                    dispMatrix = rotMatrix.PostMultiplyBy(dispMatrix);
                }

                if (wg != null)
                {
                    // The model transform applies to each entity only while it is drawn here, and
                    // the pop must match the push for the geometry stack to stay balanced.
                    wg.PushModelTransform(dispMatrix);

                    foreach (Entity ent in entitiesList)
                    {
                        wg.Draw(ent);
                    }
                    wg.PopModelTransform();
                }
            }
            return true;
        }
        // SAMPLE AND SELECT FUNCTIONS

        // Process the jig to move the selected entities and select the destination point
        protected SamplerStatus SamplerActionMove(JigPrompts prompts)
        {
            // jigPromptPointOptions holds the prompt message options
            JigPromptPointOptions jigPromptPointOptions = new JigPromptPointOptions("\nDisplacement point:");

            // Adds a keyword to the prompt text message (optional)
            jigPromptPointOptions.Keywords.Add("Rotation");
            jigPromptPointOptions.Keywords.Add("BasePoint");
            // Extra keyword with a carriage return as its global name and empty local and display
            // names, hidden and enabled. If it comes back, the switch below matches no case and
            // only the reset after the switch takes effect.
            jigPromptPointOptions.Keywords.Add("\r", String.Empty, String.Empty,false,true);

            // Null responses are accepted here, unlike the other two prompts. Such a response is
            // neither Keyword nor OK, so it ends in Cancel.
            jigPromptPointOptions.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted
                | UserInputControls.UseBasePointElevation | UserInputControls.GovernedByUCSDetect;
            jigPromptPointOptions.UseBasePoint = false;

            // Accept user input
            PromptPointResult jigPromptPointResult = prompts.AcquirePoint(jigPromptPointOptions);

            // A keyword changes the mode and returns OK, so the jig redraws and prompts again in
            // the new mode. positionSelected is cleared even for an unmatched keyword.
            if (jigPromptPointResult.Status == PromptStatus.Keyword)
            {
                // Set the proper jig action 
                switch (jigPromptPointResult.StringResult)
                {
                    case "Rotation":
                        jigglerAction = JigglerAction.JigglerActionRotate;
                        rotationSelected = false;
                        break;

                    case "BasePoint":
                        jigglerAction = JigglerAction.JigglerActionBasePoint;
                        basePointSelected = false;
                        break;
                }

                positionSelected = false;
                return SamplerStatus.OK;
            }

            else if (jigPromptPointResult.Status == PromptStatus.OK)
            {
                // Check whether the intermediate point is too close to the previous point.
                if ((this.displacementPoint - jigPromptPointResult.Value).Length > Autodesk.AutoCAD.Geometry.Tolerance.Global.EqualPoint)
                {
                    displacementPoint = jigPromptPointResult.Value;
                    positionSelected = true;
                    return SamplerStatus.OK;
                }
            }
            else
            {
                return SamplerStatus.Cancel;
            }

            return SamplerStatus.NoChange;
        }


        // Process the jig to rotate the selected entities and select the rotation angle
        protected SamplerStatus SamplerActionRotate(JigPrompts prompts)
        {
            JigPromptAngleOptions jigPromptAngleOptions = new JigPromptAngleOptions("\nRotation angle:");
              
            jigPromptAngleOptions.Keywords.Add("Displacement");
            jigPromptAngleOptions.Keywords.Add("BasePoint");
            jigPromptAngleOptions.Keywords.Add("\r", String.Empty, String.Empty, false, true);
            jigPromptAngleOptions.UserInputControls = UserInputControls.Accept3dCoordinates
                | UserInputControls.UseBasePointElevation | UserInputControls.GovernedByUCSDetect;

            // Set the base point
            jigPromptAngleOptions.BasePoint = displacementPoint;
            // Cleared on every sample, so the rotation stays in the preview even after an earlier
            // TransformEntities call.
            rotationDone = false;
            jigPromptAngleOptions.UseBasePoint = true;

            PromptDoubleResult jigPromptDoubleResult = prompts.AcquireAngle(jigPromptAngleOptions);

            if (jigPromptDoubleResult.Status == PromptStatus.Keyword)
            {
                switch (jigPromptDoubleResult.StringResult)
                {
                    case "Displacement":
                        jigglerAction = JigglerAction.JigglerActionMove;
                        positionSelected = false;
                        rotationSelected = false;
                        break;

                    case "BasePoint":
                        jigglerAction = JigglerAction.JigglerActionBasePoint;
                        basePointSelected = false;
                        positionSelected = false;
                        break;

                }
                return SamplerStatus.OK;
            }

            else if (jigPromptDoubleResult.Status == PromptStatus.OK)
            {
                // Angles are compared with the point tolerance. An unchanged angle still marks the
                // rotation selected but returns NoChange, so no redraw happens.
                if (Math.Abs(rotationAngle - jigPromptDoubleResult.Value) > Autodesk.AutoCAD.Geometry.Tolerance.Global.EqualPoint)
                {
                    rotationAngle = jigPromptDoubleResult.Value;
                    rotationSelected = true;
                    return SamplerStatus.OK;
                }
                else
                {
                    rotationSelected = true;
                }
            }
            else
            {
                return SamplerStatus.Cancel;
            }

            return SamplerStatus.NoChange;
        }


        // Process the jig to redefine the base point
        protected SamplerStatus SamplerActionBasePoint(JigPrompts prompts)
        {
            // jigPromptPointOptions holds the prompt message options
            JigPromptPointOptions jigPromptPointOptions = new JigPromptPointOptions("\nBase point:");

            // Adds a keyword to the prompt text message (optional)
            jigPromptPointOptions.Keywords.Add("Displacement");
            jigPromptPointOptions.Keywords.Add("Rotation");
            jigPromptPointOptions.Keywords.Add("\r", String.Empty, String.Empty, false, true);
            jigPromptPointOptions.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.UseBasePointElevation | UserInputControls.GovernedByUCSDetect;

            // Accept user input
            PromptPointResult jigPromptPointResult = prompts.AcquirePoint(jigPromptPointOptions);

            // A keyword switches mode and returns OK, and an unmatched keyword changes nothing
            // else.
            if (jigPromptPointResult.Status == PromptStatus.Keyword )
            {
                switch (jigPromptPointResult.StringResult)
                {
                    case "Displacement":
                        jigglerAction = JigglerAction.JigglerActionMove;
                        positionSelected = false;
                        basePointSelected = false;
                        break;

                    case "Rotation":
                        jigglerAction = JigglerAction.JigglerActionRotate;
                        rotationSelected = false;
                        basePointSelected = false;
                        break; 
                }
                return SamplerStatus.OK;
            }

            else if (jigPromptPointResult.Status == PromptStatus.OK)
            {
                // The new base point replaces the start of the displacement vector, so the preview
                // offset becomes the vector from this pick to displacementPoint. The mode stays
                // base-point, so the next sample prompts again.
                basePointBeforeSelection = jigPromptPointResult.Value;
                basePointSelected = true;
                return SamplerStatus.OK;
            }
            // Any other status, such as a cancel, ends the jig.
            return SamplerStatus.Cancel;
        }


        // MAIN SAMPLER
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            // Sends each sample to the prompt for the current mode. Keyword handlers change
            // jigglerAction, so the next sample uses the new prompt.
            if (jigglerAction == JigglerAction.JigglerActionMove)
                return SamplerActionMove(prompts);
            else if (jigglerAction == JigglerAction.JigglerActionRotate)
                return SamplerActionRotate(prompts);
            else if (jigglerAction == JigglerAction.JigglerActionBasePoint)
                return SamplerActionBasePoint(prompts);

            return SamplerStatus.NoChange;
        }
        #endregion

    }
}
