// Stand-in for the AutoCAD host's Autodesk.AutoCAD.EditorInput API as this plug-in uses it: an
// editor whose prompts and drags are answered from a queue that the caller fills, and which keeps
// the commands it is given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        None,
        OK,
        Keyword,
        Cancel,
        Error
    }

    public enum SamplerStatus
    {
        OK,
        NoChange,
        Cancel
    }

    [Flags]
    public enum UserInputControls
    {
        GovernedByOrthoMode = 1,
        NullResponseAccepted = 2,
        Accept3dCoordinates = 4,
        AnyBlankTerminatesInput = 8,
        InitialBlankTerminatesInput = 16,
        GovernedByUCSDetect = 32,
        UseBasePointElevation = 64
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    /// <summary>
    /// The input point a point monitor sees.
    /// </summary>
    public class InputPointContext
    {
        internal InputPointContext(Point3d rawPoint)
        {
            RawPoint = rawPoint;
        }

        /// <summary>
        /// The point under the cursor, in world coordinates.
        /// </summary>
        public Point3d RawPoint { get; }
    }

    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context)
        {
            Context = context;
        }

        public InputPointContext Context { get; }
    }

    /// <summary>
    /// The outcome of a prompt: its status, and the keyword when the status is Keyword.
    /// </summary>
    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }

        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string stringResult, double value) : base(status, stringResult)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status, null)
        {
            Value = value;
        }

        /// <summary>
        /// The selected objects; null unless the status is OK.
        /// </summary>
        public SelectionSet Value { get; }
    }

    public class SelectionSet : IEnumerable
    {
        private readonly ObjectId[] mIds;

        internal SelectionSet(ObjectId[] ids)
        {
            mIds = ids;
        }

        public ObjectId[] GetObjectIds()
        {
            return (ObjectId[])mIds.Clone();
        }

        public IEnumerator GetEnumerator()
        {
            return mIds.Select(id => new SelectedObject(id)).GetEnumerator();
        }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id)
        {
            ObjectId = id;
        }

        public ObjectId ObjectId { get; }
    }

    public class KeywordCollection
    {
        private readonly List<string> mGlobalNames = new List<string>();

        public void Add(string globalName)
        {
            mGlobalNames.Add(globalName);
        }

        public void Add(string globalName, string localName, string displayName, bool visible, bool enabled)
        {
            mGlobalNames.Add(globalName);
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message)
        {
        }

        public bool AllowSpaces { get; set; }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Options of a distance prompt. With a base point, a picked point answers with its distance
    /// from the base point.
    /// </summary>
    public class PromptDistanceOptions : PromptOptions
    {
        public PromptDistanceOptions(string message) : base(message)
        {
        }

        public Point3d BasePoint { get; set; }

        public bool UseBasePoint { get; set; }
    }

    public class PromptSelectionOptions
    {
        /// <summary>
        /// Only the first object of an answer is selected.
        /// </summary>
        public bool SingleOnly { get; set; }

        public bool SinglePickInSpace { get; set; }

        public string MessageForAdding { get; set; }
    }

    public abstract class JigPromptOptions : PromptOptions
    {
        protected JigPromptOptions(string message) : base(message)
        {
        }

        public UserInputControls UserInputControls { get; set; }

        public Point3d BasePoint { get; set; }

        public bool UseBasePoint { get; set; }
    }

    public class JigPromptPointOptions : JigPromptOptions
    {
        public JigPromptPointOptions(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Options of a jig's angle prompt. With a base point, a picked point answers with the angle
    /// of the line from the base point, measured in the XY plane from the X axis.
    /// </summary>
    public class JigPromptAngleOptions : JigPromptOptions
    {
        public JigPromptAngleOptions(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Gives a jig's sampler the input of one drag step.
    /// </summary>
    public class JigPrompts
    {
        private readonly Editor mEditor;
        private readonly object mInput;

        internal JigPrompts(Editor editor, object input)
        {
            mEditor = editor;
            mInput = input;
        }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            return mEditor.ToPointResult(mInput);
        }

        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options)
        {
            return mEditor.ToDoubleResult(mInput, options.UseBasePoint ? options.BasePoint : (Point3d?)null, true);
        }
    }

    /// <summary>
    /// Base of the drag helpers Editor.Drag runs.
    /// </summary>
    public abstract class Jig
    {
        /// <summary>
        /// Reads one input through prompts and says whether it changed anything.
        /// </summary>
        protected abstract SamplerStatus Sampler(JigPrompts prompts);

        internal SamplerStatus RunSampler(JigPrompts prompts)
        {
            return Sampler(prompts);
        }

        internal abstract bool Refresh();
    }

    /// <summary>
    /// A jig that changes one entity as the input moves.
    /// </summary>
    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity)
        {
            Entity = entity;
        }

        protected Entity Entity { get; }

        /// <summary>
        /// Applies the last sampled input to the entity.
        /// </summary>
        protected abstract bool Update();

        internal override bool Refresh()
        {
            return Update();
        }
    }

    /// <summary>
    /// A jig that draws its own preview.
    /// </summary>
    public abstract class DrawJig : Jig
    {
        /// <summary>
        /// Draws the preview for the last sampled input.
        /// </summary>
        protected abstract bool WorldDraw(Autodesk.AutoCAD.GraphicsInterface.WorldDraw draw);

        internal override bool Refresh()
        {
            return WorldDraw(new Autodesk.AutoCAD.GraphicsInterface.WorldDraw());
        }
    }

    /// <summary>
    /// The command line and prompts of a document. Prompts take their answers from Responses, in
    /// order; when it is empty, a prompt ends with status Cancel.
    /// </summary>
    public class Editor
    {
        private readonly Document mDocument;

        internal Editor(Document document)
        {
            mDocument = document;
        }

        /// <summary>
        /// Raised for every point taken from Responses, as if the cursor were there.
        /// </summary>
        public event PointMonitorEventHandler PointMonitor;

        /// <summary>
        /// Answers to the coming prompts, one item per prompt:
        /// a Point3d picks that point (GetPoint, GetDistance and AcquireAngle with a base point);
        /// a double is a distance or angle; a string is a keyword; a PromptStatus ends the prompt
        /// with that status (None for Enter, Cancel for Esc);
        /// an ObjectId or a sequence of ObjectIds is a selection (GetSelection, SelectImplied).
        /// For Drag, the item is a sequence of such inputs (a single input counts as a sequence of
        /// one): each is given to the jig's sampler in turn, the jig is refreshed after each
        /// sample that reports OK, and the drag ends with the status of the first input that is
        /// not a point or a number, or with OK after the last one. A sampler that reports Cancel
        /// ends the drag with Cancel.
        /// </summary>
        public Queue<object> Responses { get; } = new Queue<object>();

        /// <summary>
        /// The arguments of every Command call, in order.
        /// </summary>
        public List<object[]> Commands { get; } = new List<object[]>();

        /// <summary>
        /// Every string given to WriteMessage, in order.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// Maps user coordinates to world coordinates. The world system at the start.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            return ToPointResult(Next());
        }

        public PromptPointResult GetPoint(string message)
        {
            return ToPointResult(Next());
        }

        /// <summary>
        /// Returns the next string of Responses as the text typed.
        /// </summary>
        public PromptResult GetString(PromptStringOptions options)
        {
            object input = Next();
            return input is string text ? new PromptResult(PromptStatus.OK, text) : new PromptResult(StatusOf(input), null);
        }

        public PromptDoubleResult GetDistance(PromptDistanceOptions options)
        {
            return ToDoubleResult(Next(), options.UseBasePoint ? options.BasePoint : (Point3d?)null, false);
        }

        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            return ToSelectionResult(Next(), options.SingleOnly);
        }

        /// <summary>
        /// Returns the objects selected before the command started.
        /// </summary>
        public PromptSelectionResult SelectImplied()
        {
            return ToSelectionResult(Next(), false);
        }

        /// <summary>
        /// Runs the jig on the next item of Responses, as described there.
        /// </summary>
        public PromptResult Drag(Jig jig)
        {
            object item = Next();
            IEnumerable<object> inputs = item is IEnumerable list && !(item is string) ? list.Cast<object>() : new[] { item };
            foreach (object input in inputs)
            {
                SamplerStatus sampled = jig.RunSampler(new JigPrompts(this, input));
                if (sampled == SamplerStatus.Cancel)
                {
                    return new PromptResult(PromptStatus.Cancel, null);
                }

                if (sampled == SamplerStatus.OK)
                {
                    jig.Refresh();
                }

                PromptStatus status = StatusOf(input);
                if (status != PromptStatus.OK)
                {
                    return new PromptResult(status, input as string);
                }
            }

            return new PromptResult(PromptStatus.OK, null);
        }

        /// <summary>
        /// Runs a command with its arguments; they are kept in Commands.
        /// </summary>
        public void Command(params object[] parameter)
        {
            RunCommand(parameter);
        }

        private PromptStatus RunCommand(object[] parameter)
        {
            Commands.Add(parameter);
            return PromptStatus.OK;
        }

        /// <summary>
        /// Redraws the drawing, which also brings the database's Extmin and Extmax up to date.
        /// </summary>
        public void Regen()
        {
            mDocument.Database.UpdateExtents();
        }

        /// <summary>
        /// Writes the view of the screen to the "*Active" viewport. The viewport record is the
        /// only view state kept, so it is always up to date.
        /// </summary>
        public void UpdateTiledViewportsInDatabase()
        {
        }

        /// <summary>
        /// Returns the view of the "*Active" viewport.
        /// </summary>
        public ViewTableRecord GetCurrentView()
        {
            Database db = mDocument.Database;
            var table = (ViewportTable)db.ViewportTableId.GetObject(OpenMode.ForRead);
            var active = (ViewportTableRecord)table["*Active"].GetObject(OpenMode.ForRead);
            return new ViewTableRecord { ViewDirection = active.ViewDirection };
        }

        public void WriteMessage(string message)
        {
            Messages.Add(message);
        }

        private object Next()
        {
            return Responses.Count > 0 ? Responses.Dequeue() : PromptStatus.Cancel;
        }

        private static PromptStatus StatusOf(object input)
        {
            return input is string ? PromptStatus.Keyword : input is PromptStatus s ? s : PromptStatus.OK;
        }

        internal PromptPointResult ToPointResult(object input)
        {
            if (input is Point3d p)
            {
                PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(p)));
                return new PromptPointResult(PromptStatus.OK, null, p);
            }

            CheckNonValue(input, "a point");
            return new PromptPointResult(StatusOf(input), input as string, new Point3d());
        }

        internal PromptDoubleResult ToDoubleResult(object input, Point3d? basePoint, bool angle)
        {
            if (input is double d)
            {
                return new PromptDoubleResult(PromptStatus.OK, null, d);
            }

            if (input is Point3d p && basePoint != null)
            {
                PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(p)));
                Vector3d v = p - basePoint.Value;
                return new PromptDoubleResult(PromptStatus.OK, null, angle ? Math.Atan2(v.Y, v.X) : v.Length);
            }

            CheckNonValue(input, angle ? "an angle" : "a distance");
            return new PromptDoubleResult(StatusOf(input), input as string, 0.0);
        }

        private static PromptSelectionResult ToSelectionResult(object input, bool singleOnly)
        {
            ObjectId[] ids = input is ObjectId id ? new[] { id } : (input as IEnumerable<ObjectId>)?.ToArray();
            if (ids == null)
            {
                CheckNonValue(input, "a selection");
                return new PromptSelectionResult(StatusOf(input), null);
            }

            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(singleOnly ? ids.Take(1).ToArray() : ids));
        }

        private static void CheckNonValue(object input, string expected)
        {
            if (!(input is string) && !(input is PromptStatus))
            {
                throw new InvalidOperationException("The response " + input + " does not answer " + expected + " prompt.");
            }
        }
    }
}
