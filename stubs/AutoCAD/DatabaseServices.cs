// Stand-in for the AutoCAD host's Autodesk.AutoCAD.DatabaseServices API as this plug-in uses it:
// an in-memory drawing database whose objects are found by handle, with transactions, symbol
// tables and a few entity types whose extents come from their geometry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public enum Intersect
    {
        ExtendNone
    }

    /// <summary>
    /// The permanent number of an object in its database, printed as bare upper-case hex.
    /// </summary>
    public struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }

        internal long Value { get; }

        public override string ToString()
        {
            return Value.ToString("X", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Refers to one database-resident object. The default value is the null id.
    /// </summary>
    public struct ObjectId
    {
        private readonly DBObject mObject;

        internal ObjectId(DBObject obj)
        {
            mObject = obj;
        }

        public static ObjectId Null => new ObjectId();

        public bool IsNull => mObject == null;

        public bool IsValid => mObject != null && mObject.Database != null;

        public bool IsErased => mObject != null && mObject.IsErased;

        public Handle Handle => mObject == null ? new Handle() : mObject.Handle;

        internal DBObject Target => mObject;

        public DBObject GetObject(OpenMode mode)
        {
            return Transaction.Open(this, mode, false);
        }

        public DBObject Open(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            return Transaction.Open(this, mode, openErased);
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return ReferenceEquals(a.mObject, b.mObject);
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId id && id == this;
        }

        public override int GetHashCode()
        {
            return mObject == null ? 0 : mObject.GetHashCode();
        }
    }

    /// <summary>
    /// A list of object ids.
    /// </summary>
    public class ObjectIdCollection : List<ObjectId>
    {
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public class ObjectEventArgs : EventArgs
    {
        internal ObjectEventArgs(DBObject obj)
        {
            DBObject = obj;
        }

        public DBObject DBObject { get; }
    }

    /// <summary>
    /// Base of everything stored in a database. An object gets its handle when it is added to a
    /// database, by AppendEntity or a symbol table's Add.
    /// </summary>
    public abstract class DBObject : IDisposable
    {
        private long mHandle;
        private ObjectId mExtensionDictionary;

        internal Database Database { get; private set; }

        internal DBObject Owner { get; private set; }

        internal bool IsErased { get; private set; }

        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);

        public ObjectId Id => ObjectId;

        public Handle Handle => new Handle(mHandle);

        /// <summary>
        /// The object's extension dictionary; null until CreateExtensionDictionary.
        /// </summary>
        public ObjectId ExtensionDictionary => mExtensionDictionary;

        /// <summary>
        /// Gives the object an empty extension dictionary unless it has one.
        /// </summary>
        public void CreateExtensionDictionary()
        {
            if (mExtensionDictionary.IsNull)
            {
                mExtensionDictionary = Database.AddObject(new DBDictionary(), this);
            }
        }

        internal void Attach(Database db, long handle, DBObject owner)
        {
            Database = db;
            mHandle = handle;
            Owner = owner;
        }

        /// <summary>
        /// Marks the object erased. Aborting the transaction it was erased in brings it back.
        /// </summary>
        public void Erase()
        {
            IsErased = true;
            Database?.TransactionManager.RecordUndo(() => IsErased = false);
        }

        /// <summary>
        /// Opens the object for write. Objects are always writable here.
        /// </summary>
        public void UpgradeOpen()
        {
        }

        public void DowngradeOpen()
        {
        }

        public void Dispose()
        {
        }

        internal virtual void Detach(DBObject child)
        {
            if (mExtensionDictionary.Target == child)
            {
                mExtensionDictionary = ObjectId.Null;
            }
        }

        internal virtual DBObject CloneDetached()
        {
            DBObject copy = (DBObject)MemberwiseClone();
            copy.Attach(null, 0, null);
            copy.IsErased = false;
            copy.mExtensionDictionary = ObjectId.Null;
            return copy;
        }
    }

    /// <summary>
    /// A drawable object. Bounds come from the points of its geometry.
    /// </summary>
    public abstract class Entity : DBObject
    {
        private ObjectId mLayerId;

        /// <summary>
        /// The AutoCAD color index; 256 means by layer.
        /// </summary>
        public int ColorIndex { get; set; } = 256;

        /// <summary>
        /// The box around the geometry, or null when the entity has no geometry.
        /// </summary>
        public Extents3d? Bounds
        {
            get
            {
                Extents3d box = new Extents3d();
                bool any = false;
                foreach (Point3d p in GetPoints())
                {
                    box.AddPoint(p);
                    any = true;
                }

                return any ? box : (Extents3d?)null;
            }
        }

        public Extents3d GeometricExtents => Bounds ?? throw new InvalidOperationException("The entity has no geometry.");

        public abstract void TransformBy(Matrix3d transform);

        /// <summary>
        /// Takes the current layer of the entity's database, or of the working database, and sets
        /// the color to by-layer.
        /// </summary>
        public void SetDatabaseDefaults()
        {
            Database db = Database ?? HostApplicationServices.WorkingDatabase;
            if (db != null)
            {
                mLayerId = db.Clayer;
            }

            ColorIndex = 256;
        }

        public void SetLayerId(ObjectId layerId, bool doSubents)
        {
            mLayerId = layerId;
        }

        /// <summary>
        /// Adds to points every point where a straight segment of this entity meets one of the
        /// other entity.
        /// </summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            const double tol = 1e-9;
            List<Point3d> mine = GetChain();
            List<Point3d> other = entityPointer.GetChain();
            for (int i = 0; i + 1 < mine.Count; i++)
            {
                for (int j = 0; j + 1 < other.Count; j++)
                {
                    Vector3d d1 = mine[i + 1] - mine[i];
                    Vector3d d2 = other[j + 1] - other[j];
                    Vector3d r = mine[i] - other[j];
                    double aa = d1.DotProduct(d1), bb = d1.DotProduct(d2), cc = d2.DotProduct(d2);
                    double dd = d1.DotProduct(r), ee = d2.DotProduct(r);
                    double den = aa * cc - bb * bb;
                    if (Math.Abs(den) <= 1e-12 * aa * cc)
                    {
                        continue;
                    }

                    double s = (bb * ee - cc * dd) / den;
                    double t = (aa * ee - bb * dd) / den;
                    if (s < -tol || s > 1 + tol || t < -tol || t > 1 + tol)
                    {
                        continue;
                    }

                    Point3d p = mine[i] + d1 * s;
                    if ((p - (other[j] + d2 * t)).Length <= tol)
                    {
                        points.Add(p);
                    }
                }
            }
        }

        internal abstract IEnumerable<Point3d> GetPoints();

        /// <summary>
        /// The corners of the entity's straight segments, in order; empty for other geometry.
        /// </summary>
        internal virtual List<Point3d> GetChain()
        {
            return new List<Point3d>();
        }
    }

    public class Line : Entity
    {
        public Line(Point3d startPoint, Point3d endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point3d StartPoint { get; set; }

        public Point3d EndPoint { get; set; }

        public override void TransformBy(Matrix3d transform)
        {
            StartPoint = StartPoint.TransformBy(transform);
            EndPoint = EndPoint.TransformBy(transform);
        }

        internal override IEnumerable<Point3d> GetPoints()
        {
            return new[] { StartPoint, EndPoint };
        }

        internal override List<Point3d> GetChain()
        {
            return new List<Point3d> { StartPoint, EndPoint };
        }
    }

    /// <summary>
    /// A planar polyline of straight segments. Vertices are kept in the polyline's own plane, and
    /// TransformBy moves that plane.
    /// </summary>
    public class Polyline : Entity
    {
        private List<Point2d> mVertices = new List<Point2d>();
        private Matrix3d mPlane = Matrix3d.Identity;

        public bool Closed { get; set; }

        /// <summary>
        /// Inserts a vertex at index. Bulges and widths are not kept: segments are straight.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            mVertices.Insert(index, pt);
        }

        public override void TransformBy(Matrix3d transform)
        {
            mPlane = transform * mPlane;
        }

        internal override IEnumerable<Point3d> GetPoints()
        {
            Matrix3d plane = mPlane;
            return mVertices.Select(v => new Point3d(v.X, v.Y, 0).TransformBy(plane)).ToList();
        }

        internal override List<Point3d> GetChain()
        {
            List<Point3d> pts = GetPoints().ToList();
            if (Closed && pts.Count > 2)
            {
                pts.Add(pts[0]);
            }

            return pts;
        }

        internal override DBObject CloneDetached()
        {
            Polyline copy = (Polyline)base.CloneDetached();
            copy.mVertices = new List<Point2d>(mVertices);
            return copy;
        }
    }

    /// <summary>
    /// A solid. Only frustums are made; their geometry is kept as points sampled around the two
    /// end ellipses.
    /// </summary>
    public class Solid3d : Entity
    {
        private List<Point3d> mPoints = new List<Point3d>();

        /// <summary>
        /// Replaces the solid by a frustum along the Z axis, centred on the origin, with an
        /// elliptic base of the given radii at -height/2 and a similar top at +height/2.
        /// </summary>
        public void CreateFrustum(double height, double xRadius, double yRadius, double topXRadius)
        {
            const int samples = 32;
            double topYRadius = xRadius == 0 ? topXRadius : yRadius * topXRadius / xRadius;
            mPoints = new List<Point3d>();
            for (int i = 0; i < samples; i++)
            {
                double a = 2 * Math.PI * i / samples;
                mPoints.Add(new Point3d(xRadius * Math.Cos(a), yRadius * Math.Sin(a), -height / 2));
                mPoints.Add(new Point3d(topXRadius * Math.Cos(a), topYRadius * Math.Sin(a), height / 2));
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            mPoints = mPoints.Select(p => p.TransformBy(transform)).ToList();
        }

        internal override IEnumerable<Point3d> GetPoints()
        {
            return mPoints;
        }
    }

    /// <summary>
    /// Multi-line text. Its box runs Width along Direction from Location, and one text height
    /// per line downwards.
    /// </summary>
    public class MText : Entity
    {
        private double mTextHeight = 2.5;

        public Point3d Location { get; set; }

        public Vector3d Direction { get; set; } = Vector3d.XAxis;

        public double Width { get; set; }

        public string Contents { get; set; } = string.Empty;

        public ObjectId TextStyleId { get; set; }

        public bool ShowBorders { get; set; }

        public override void TransformBy(Matrix3d transform)
        {
            Vector3d dir = Direction.TransformBy(transform);
            double scale = dir.Length / Direction.Length;
            Location = Location.TransformBy(transform);
            Direction = dir.GetNormal();
            Width *= scale;
            mTextHeight *= scale;
        }

        internal override IEnumerable<Point3d> GetPoints()
        {
            int lines = Contents.Split(new[] { "\\P", "\n" }, StringSplitOptions.None).Length;
            Vector3d along = Direction.GetNormal() * Width;
            Vector3d down = -Vector3d.ZAxis.CrossProduct(Direction).GetNormal() * (lines * mTextHeight);
            return new[] { Location, Location + along, Location + down, Location + along + down };
        }
    }

    /// <summary>
    /// An insert of a block definition at a position.
    /// </summary>
    public class BlockReference : Entity
    {
        private readonly ObjectId mBlockId;
        private Matrix3d mTransform;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            mBlockId = blockTableRecord;
            mTransform = Matrix3d.Displacement(position - Point3d.Origin);
        }

        public string Name => ((BlockTableRecord)mBlockId.Target).Name;

        public ObjectId BlockTableRecord => mBlockId;

        public ObjectId BlockId => mBlockId;

        /// <summary>
        /// Maps block coordinates to the coordinates of the space holding the reference.
        /// </summary>
        public Matrix3d BlockTransform => mTransform;

        public override void TransformBy(Matrix3d transform)
        {
            mTransform = transform * mTransform;
        }

        /// <summary>
        /// Appends transformed copies of the block's entities to the space that holds this
        /// reference; each append raises Database.ObjectAppended.
        /// </summary>
        public void ExplodeToOwnerSpace()
        {
            BlockTableRecord owner = (BlockTableRecord)Owner;
            foreach (Entity e in ((BlockTableRecord)mBlockId.Target).Entities.ToList())
            {
                Entity copy = (Entity)e.CloneDetached();
                copy.TransformBy(mTransform);
                owner.AppendEntity(copy);
            }
        }

        internal override IEnumerable<Point3d> GetPoints()
        {
            Matrix3d m = mTransform;
            return ((BlockTableRecord)mBlockId.Target).Entities.SelectMany(e => e.GetPoints()).Select(p => p.TransformBy(m)).ToList();
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// A table of records looked up by name, ignoring case.
    /// </summary>
    public abstract class SymbolTable : DBObject
    {
        private readonly Dictionary<string, SymbolTableRecord> mRecords = new Dictionary<string, SymbolTableRecord>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True when a record of that name exists and is not erased.
        /// </summary>
        public bool Has(string name)
        {
            return mRecords.TryGetValue(name, out SymbolTableRecord r) && !r.IsErased;
        }

        public ObjectId this[string name]
        {
            get
            {
                if (!Has(name))
                {
                    throw new KeyNotFoundException("No record named '" + name + "'.");
                }

                return mRecords[name].ObjectId;
            }
        }

        /// <summary>
        /// Adds the record to the table and to the table's database.
        /// </summary>
        public ObjectId Add(SymbolTableRecord record)
        {
            mRecords[record.Name] = record;
            Database.AddObject(record, this);
            return record.ObjectId;
        }

        internal override void Detach(DBObject child)
        {
            base.Detach(child);
            if (child is SymbolTableRecord record)
            {
                mRecords.Remove(record.Name);
            }
        }
    }

    public class BlockTable : SymbolTable
    {
    }

    /// <summary>
    /// A block definition: model space or a named block. It owns its entities.
    /// </summary>
    public class BlockTableRecord : SymbolTableRecord
    {
        public const string ModelSpace = "*Model_Space";

        private readonly List<Entity> mEntities = new List<Entity>();

        /// <summary>
        /// The path of the drawing an external reference points to; empty for ordinary blocks.
        /// </summary>
        public string PathName { get; } = string.Empty;

        internal IEnumerable<Entity> Entities => mEntities.Where(e => !e.IsErased);

        /// <summary>
        /// Adds the entity to this block and to the block's database, which gives it a handle and
        /// raises Database.ObjectAppended.
        /// </summary>
        public ObjectId AppendEntity(Entity entity)
        {
            mEntities.Add(entity);
            Database.AddObject(entity, this);
            return entity.ObjectId;
        }

        /// <summary>
        /// Walks the ids of the entities that are not erased, in the order they were appended.
        /// </summary>
        public BlockTableRecordEnumerator GetEnumerator()
        {
            return new BlockTableRecordEnumerator(Entities.Select(e => e.ObjectId).ToList());
        }

        internal void Clear()
        {
            mEntities.Clear();
        }

        internal override void Detach(DBObject child)
        {
            base.Detach(child);
            mEntities.Remove(child as Entity);
        }
    }

    public class BlockTableRecordEnumerator
    {
        private readonly List<ObjectId> mIds;
        private int mIndex = -1;

        internal BlockTableRecordEnumerator(List<ObjectId> ids)
        {
            mIds = ids;
        }

        public ObjectId Current => mIds[mIndex];

        public bool MoveNext()
        {
            return ++mIndex < mIds.Count;
        }
    }

    public class ViewportTable : SymbolTable
    {
    }

    /// <summary>
    /// A viewport: what part of the drawing it shows and from where.
    /// </summary>
    public class ViewportTableRecord : SymbolTableRecord
    {
        public double Height { get; } = 100.0;

        public double Width { get; } = 100.0;

        public Point3d Target { get; }

        public Vector3d ViewDirection { get; } = Vector3d.ZAxis;

        public double ViewTwist { get; }
    }

    public class ViewTableRecord : SymbolTableRecord
    {
        public Vector3d ViewDirection { get; internal set; }
    }

    public class TextStyleTable : SymbolTable
    {
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public FontDescriptor Font { get; set; }

        public double PriorSize { get; set; }
    }

    public struct FontDescriptor
    {
        private readonly string mTypeFace;

        /// <summary>
        /// Names the typeface; the flags are not kept, as no text is rendered.
        /// </summary>
        public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily)
        {
            mTypeFace = typeFace;
        }
    }

    public class LayerTable : SymbolTable
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Autodesk.AutoCAD.Colors.Color Color { get; set; }
    }

    /// <summary>
    /// Starts transactions on one database and keeps the open ones, innermost last.
    /// </summary>
    public class TransactionManager
    {
        private readonly List<Transaction> mOpen = new List<Transaction>();

        public Transaction StartTransaction()
        {
            Transaction t = new Transaction(this);
            mOpen.Add(t);
            return t;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (mOpen.Count == 0)
            {
                throw new InvalidOperationException("No transaction is open.");
            }

            return mOpen[mOpen.Count - 1].GetObject(id, mode);
        }

        internal void RecordUndo(Action undo)
        {
            if (mOpen.Count > 0)
            {
                mOpen[mOpen.Count - 1].Undo.Add(undo);
            }
        }

        /// <summary>
        /// Ends the transaction. On commit its undo steps pass to the enclosing transaction.
        /// </summary>
        internal void End(Transaction t, bool committed)
        {
            int index = mOpen.IndexOf(t);
            mOpen.Remove(t);
            if (committed && index > 0)
            {
                mOpen[index - 1].Undo.AddRange(t.Undo);
            }
        }
    }

    /// <summary>
    /// A unit of changes. Objects appended or erased while it is the innermost open transaction
    /// are taken back by Abort, or by Dispose without Commit; other changes stay.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly TransactionManager mManager;
        private bool mEnded;

        internal Transaction(TransactionManager manager)
        {
            mManager = manager;
        }

        internal List<Action> Undo { get; } = new List<Action>();

        internal static DBObject Open(ObjectId id, OpenMode mode, bool openErased)
        {
            DBObject obj = id.Target;
            if (obj == null)
            {
                throw new ArgumentException("The object id is null.");
            }

            if (obj.IsErased && !openErased)
            {
                throw new InvalidOperationException("The object " + obj.Handle + " was erased.");
            }

            return obj;
        }

        /// <summary>
        /// Returns the object; an erased one only with openErased.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased = false, bool forceOpenOnLockedLayer = false)
        {
            return Open(id, mode, openErased);
        }

        /// <summary>
        /// Confirms an object just added to the database; with add false it is taken out again.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (!add && obj.Database != null)
            {
                obj.Database.RemoveObject(obj);
            }
        }

        public void Commit()
        {
            if (!mEnded)
            {
                mEnded = true;
                mManager.End(this, true);
            }
        }

        public void Abort()
        {
            if (!mEnded)
            {
                mEnded = true;
                for (int i = Undo.Count - 1; i >= 0; i--)
                {
                    Undo[i]();
                }

                mManager.End(this, false);
            }
        }

        public void Dispose()
        {
            Abort();
        }
    }

    /// <summary>
    /// An in-memory drawing. Every object in it has a handle, allocated upwards from 1.
    /// </summary>
    public class Database : IDisposable
    {
        private readonly Dictionary<long, DBObject> mObjects = new Dictionary<long, DBObject>();
        private long mLastHandle;
        private ObjectId mModelSpaceId;

        /// <summary>
        /// Creates a database with empty symbol tables. With buildDefaultDrawing it also gets
        /// model space, layer "0", text style "Standard" and the "*Active" viewport.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            BlockTableId = AddObject(new BlockTable(), null);
            LayerTableId = AddObject(new LayerTable(), null);
            TextStyleTableId = AddObject(new TextStyleTable(), null);
            ViewportTableId = AddObject(new ViewportTable(), null);
            if (buildDefaultDrawing)
            {
                AddDefaults();
            }
        }

        public event ObjectEventHandler ObjectAppended;

        public TransactionManager TransactionManager { get; } = new TransactionManager();

        public ObjectId BlockTableId { get; }

        public ObjectId LayerTableId { get; }

        public ObjectId TextStyleTableId { get; }

        public ObjectId ViewportTableId { get; }

        public ObjectId Clayer { get; set; }

        public ObjectId Textstyle { get; set; }

        public ObjectId CurrentSpaceId => mModelSpaceId;

        /// <summary>
        /// Lower corner of the drawing extents; inverted (above Extmax) while unknown.
        /// </summary>
        public Point3d Extmin { get; set; } = new Point3d(1e20, 1e20, 1e20);

        public Point3d Extmax { get; set; } = new Point3d(-1e20, -1e20, -1e20);

        public double Plinewid => 0.0;

        /// <summary>
        /// The file the drawing was read from; empty for a new drawing.
        /// </summary>
        public string Filename { get; internal set; } = string.Empty;

        internal BlockTableRecord ModelSpace => (BlockTableRecord)mModelSpaceId.Target;

        /// <summary>
        /// Finds the object with the handle, erased or not.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (!mObjects.TryGetValue(objHandle.Value, out DBObject obj))
            {
                throw new ArgumentException("No object has handle " + objHandle + ".");
            }

            return obj.ObjectId;
        }

        /// <summary>
        /// Finds the object with the handle, erased or not; false if no object has it.
        /// </summary>
        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            id = mObjects.TryGetValue(handle.Value, out DBObject obj) ? obj.ObjectId : ObjectId.Null;
            return !id.IsNull;
        }

        /// <summary>
        /// Reads the LINE entities of a DXF file's ENTITIES section into model space; other
        /// entities are skipped. The log file is not written.
        /// </summary>
        public void DxfIn(string fileName, string logFilename)
        {
            if (mModelSpaceId.IsNull)
            {
                AddDefaults();
            }

            string[] lines = File.ReadAllLines(fileName).Select(l => l.Trim()).ToArray();
            bool inEntities = false;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                if (lines[i] == "2" && i >= 2 && lines[i - 1] == "SECTION")
                {
                    inEntities = lines[i + 1] == "ENTITIES";
                }

                if (!inEntities || lines[i] != "0" || lines[i + 1] != "LINE")
                {
                    continue;
                }

                Dictionary<string, double> v = new Dictionary<string, double>();
                for (int j = i + 2; j + 1 < lines.Length && lines[j] != "0"; j += 2)
                {
                    double.TryParse(lines[j + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out double d);
                    v[lines[j]] = d;
                }

                Func<string, double> g = code => v.TryGetValue(code, out double d) ? d : 0.0;
                ModelSpace.AppendEntity(new Line(new Point3d(g("10"), g("20"), g("30")), new Point3d(g("11"), g("21"), g("31"))));
            }
        }

        /// <summary>
        /// Makes a block definition named blockName in this database from copies of the source
        /// database's model space entities, replacing the contents of an existing block of that
        /// name, and returns its id.
        /// </summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            BlockTable table = (BlockTable)BlockTableId.Target;
            BlockTableRecord record;
            if (table.Has(blockName))
            {
                record = (BlockTableRecord)table[blockName].Target;
                record.Clear();
            }
            else
            {
                record = new BlockTableRecord { Name = blockName };
                table.Add(record);
            }

            foreach (Entity e in dataBase.ModelSpace.Entities.ToList())
            {
                record.AppendEntity((Entity)e.CloneDetached());
            }

            return record.ObjectId;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Gives the object the next handle, files it under its owner and raises ObjectAppended.
        /// </summary>
        internal ObjectId AddObject(DBObject obj, DBObject owner)
        {
            obj.Attach(this, ++mLastHandle, owner);
            mObjects[mLastHandle] = obj;
            TransactionManager.RecordUndo(() => RemoveObject(obj));
            ObjectAppended?.Invoke(this, new ObjectEventArgs(obj));
            return obj.ObjectId;
        }

        internal void RemoveObject(DBObject obj)
        {
            mObjects.Remove(obj.Handle.Value);
            obj.Owner?.Detach(obj);
            obj.Attach(null, 0, null);
        }

        /// <summary>
        /// Recomputes Extmin and Extmax from the model space entities, if any has geometry.
        /// </summary>
        internal void UpdateExtents()
        {
            Extents3d box = new Extents3d();
            bool any = false;
            foreach (Entity e in ModelSpace.Entities)
            {
                Extents3d? b = e.Bounds;
                if (b != null)
                {
                    box.AddExtents(b.Value);
                    any = true;
                }
            }

            if (any)
            {
                Extmin = box.MinPoint;
                Extmax = box.MaxPoint;
            }
        }

        private void AddDefaults()
        {
            mModelSpaceId = ((BlockTable)BlockTableId.Target).Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            Clayer = ((LayerTable)LayerTableId.Target).Add(new LayerTableRecord { Name = "0", Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 7) });
            Textstyle = ((TextStyleTable)TextStyleTableId.Target).Add(new TextStyleTableRecord { Name = "Standard", PriorSize = 2.5 });
            ((ViewportTable)ViewportTableId.Target).Add(new ViewportTableRecord { Name = "*Active" });
        }
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database;
    }

    public static class SymbolUtilityServices
    {
        /// <summary>
        /// Replaces each character not allowed in a symbol name by an underscore. The vertical
        /// bar is kept only when allowVerticalBar is set.
        /// </summary>
        public static string RepairSymbolName(string oldName, bool allowVerticalBar)
        {
            const string invalid = "<>/\\\":;?*,=`";
            return new string(oldName.Select(c => invalid.IndexOf(c) >= 0 || (c == '|' && !allowVerticalBar) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Returns the file name of the path without the given extension, for example
        /// "C:\dxf\Unit 1.dxf" with "dxf" gives "Unit 1".
        /// </summary>
        public static string GetSymbolNameFromPathName(string pathName, string extensions)
        {
            string name = Path.GetFileName(pathName.Replace('\\', Path.DirectorySeparatorChar));
            string suffix = "." + extensions;
            return name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - suffix.Length) : name;
        }
    }
}
