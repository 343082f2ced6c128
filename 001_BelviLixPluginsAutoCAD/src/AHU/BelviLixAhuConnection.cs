/*
 * Connection stub of an air-handling unit tied to the drawing part named by Handle.
 * LoadBelviLixAttributes reads the system id, a display name, and sizing flow and pressure from
 * the drawing. The write methods push sound generation, airflow limits, pressure and flow back as
 * part attributes. The explicit interface members expose diameter, width and height through
 * IBelviLixConnectionStub.
 */
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.MagiCOM;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.AutoCAD.AHU
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BelviLixAhuConnection : AutoCADAhuConnection, IBelviLixConnectionStub
    {
        /// <summary>
        /// Does nothing unless Handle is a real AutoCAD handle. Error logging is switched off while
        /// optional attributes are read, and restored on every exit, including the throw.
        /// </summary>
        public void LoadBelviLixAttributes()
        {
            if (!AcadHandlesList.IsRealAcadHandle(Handle))
            {
                return;
            }
            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
            SystemID = magiComUtils.GetPartAttribute<String>(Handle, "/part/system/id");
            // The name combines user code and system name; for example, "S1" and "Supply" give S1
            // "Supply".
            Name = String.Format("{0} \"{1}\"", magiComUtils.GetPartAttribute<String>(Handle, "/part/system/UserCode"),
                magiComUtils.GetPartAttribute<String>(Handle, "/part/system/Name"));
            bool previousLogErrors = magiComUtils.LogErrors;
            magiComUtils.LogErrors = false;
            double airFlow = 0;
            // For untyped fittings, flow comes from the first connected part reporting a nonzero
            // value. A "-" counts as no value, and an unparsable value raises
            // ApplicationException.
            if (magiComUtils.IsPartOfType(Handle, "EWAPART_UNTYPEDFITTING"))
            {
                AcadHandlesList parts = magiComUtils.GetAllConnectedParts(Handle, true);
                foreach (string part in parts)
                {
                    if (AcadHandlesList.IsRealAcadHandle(part))
                    {
                        string result = magiComUtils.GetPartAttribute<String>(part, "/Part/qv_SizingFlow/ls", String.Empty);
                        try
                        {
                            if (result != "-")
                                airFlow = double.Parse(result);
                        }
                        catch (Exception)
                        {
                            airFlow = 0;
                            magiComUtils.LogErrors = previousLogErrors;
                            throw new ApplicationException("The selected unit is connected to ductwork which is not calculated or ductwork's calculated pressure drop is zero.");
                        }
                        if (airFlow != 0)
                        {
                            break;
                        }
                    }
                }
            }
            // Qv_ls and Dp_Pa keep their previous values when the value read is zero.
            if (airFlow != 0)
            {
                Qv_ls = airFlow;
            }
            airFlow = magiComUtils.GetPartAttribute<double>(Handle, "/Part/p_SizingFlow/Pa", 0);
            if (airFlow != 0)
            {
                Dp_Pa = airFlow;
            }
            magiComUtils.LogErrors = previousLogErrors;
        }

        public void WriteConnectionStubDuctData()
        {
            // Sound levels are stored as one space-delimited string. Airflow limits are skipped
            // for outdoor and exhaust systems.
            string definition = TypeConversion.GetSpaceDelimeteredString<double>(SoundGeneration_dB);
            MagiComUtils.GetMagiComUtilsInstance().SetPartAttribute<string>(Handle, "/part/sound/generation/db", definition);
            if (SystemType != "outdoor" && SystemType != "exhaust")
            {
                SetAirFlowLimits();
            }
        }

        public void SetAirFlowLimits()
        {
            // When both stored limits are below 0.001, limits are taken from the AirFlowMin_ls and
            // AirFlowMax_ls properties instead. Any exception in either branch is caught, and then
            // no limit is written.
            if (Qv_MinLimit_ls < 0.001 && Qv_MaxLimit_ls < 0.001)
            {
                string minLimit = "AirFlowMin_ls";
                string maxLimit = "AirFlowMax_ls";
                try
                {
                    double min = this.Properties.GetPropertyValue<double>(minLimit);
                    double max = this.Properties.GetPropertyValue<double>(maxLimit);
                    MagiComUtils.GetMagiComUtilsInstance().SetAirFlowLimits(this.Handle, min, max, Qv_LimitErrorMsg);
                }
                catch (Exception)
                {
                    
                }
            }
            else
            {
                try
                {
                    MagiComUtils.GetMagiComUtilsInstance().SetAirFlowLimits(this.Handle, Qv_MinLimit_ls, Qv_MaxLimit_ls, Qv_LimitErrorMsg);
                }
                catch (Exception)
                {
                    
                }
            }
        }

        public void WriteConnectionStubPipeData()
        {
            // Pressure and flow are written as set values on the part.
            MagiComUtils.GetMagiComUtilsInstance().SetPartAttribute<double>(this.Handle, "/part/dp_set/pa", this.Dp_Pa);
            MagiComUtils.GetMagiComUtilsInstance().SetPartAttribute<double>(this.Handle, "/part/qv_set/ls", this.Qv_ls);
        }

        public BelviLixAhuConnection() : base()
        {
        }

        public BelviLixAhuConnection(string id, string system_type, double dim1, double dim2, Point3D pos_mp, Vector3D dir_mp, Vector3D nor_mp, string connection_type) : base(id, system_type, dim1, dim2, pos_mp, dir_mp, nor_mp, connection_type)
        {
        }

        public int ShapeID
        {
            get
            { 
                // Maps IsCircular to the circular or rectangular MagiCOM shape id.
                return (this.IsCircular() ? (int)MagiDefines.EWA_DuctShapeID.CIRCULAR : (int)MagiDefines.EWA_DuctShapeID.RECTANGULAR); 
            }
        }

        public static List<Type> GetKnownTypes()
        {
            // Lists this type for DataContract known-type resolution.
            return new List<Type>() { typeof(BelviLixAhuConnection) };
        }

        #region IConnectionStub Members

        double IBelviLixConnectionStub.Diameter
        {
            get { return this.Diameter; }
        }

        double IBelviLixConnectionStub.Width
        {
            get { return this.Width; }
        }

        double IBelviLixConnectionStub.Height
        {
            get { return this.Height; }
        }

        #endregion
    }
}
