/*
 * Static helpers that prompt the AutoCAD user to pick drawing objects and turn the picks into
 * plugin data. One path reads an air handling unit or component from the JSON xrecord stored on
 * the picked object. When the MagiCOM utilities report as loaded, that path also loads the
 * object's attributes, connection data, offset and any linked unit. Two other paths collect
 * airflow and pressure-drop values from selected ductwork into an `AirSides` passed by reference,
 * then hand the result to the unit's configurator input. The last path reads shape, size, flow and
 * sound data from a picked straight duct or bend. Each path repeats `ACADUtils.SelectObjects`
 * until it has a usable pick or the user cancels.
 */
using Autodesk.AutoCAD.BoundaryRepresentation;
using Autodesk.AutoCAD.DatabaseServices;
using BelviLix.Plugins.AutoCAD.AHU;
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.Models.Ventilation;
using static BelviLix.Plugins.MagiDefines;
using System;
using System.Collections.Generic;
using System.Collections;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Windows;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.AutoCAD
{
  public class BelviLixMgr
  {
    /// <summary>
    /// Loops until a unit or component is resolved, or the user cancels; on cancel the returned
    /// list is empty. When a linked unit exists, the list holds that linked unit first and the
    /// picked one second; otherwise it holds one element. With `viewOnly`, an
    /// `ApplicationException` thrown while loading attributes returns the object loaded so far
    /// instead of propagating.
    /// </summary>
    public static List<BaseBelviLixAhu> SelectBelviLixAhuOrComponent(string prompt, bool only_unit, CustomerData customerData, bool viewOnly = false, bool separateInletAndOutlet = false)
    {
      List<BaseBelviLixAhu> list = new List<BaseBelviLixAhu>();
      BaseBelviLixAhu selectedAhu = null;
      while (selectedAhu == null)
      {
        SelectObjectsRetVal retVal = SelectObjectsRetVal.OK;
        AcadHandlesList acadHandlesList = ACADUtils.SelectObjects(customerData.ApplicationName + ": " + prompt, ref retVal, true);
        if (retVal == SelectObjectsRetVal.Cancelled)
          break;
        if (retVal == SelectObjectsRetVal.OK && acadHandlesList.Count >= 0)
        {
          // Only the first selected handle is read; null or empty xrecord data means the pick is
          // not one of the customer's parts, which shows the alert and prompts again.
          string dataFromXrecord = BaseBelviLixAhu.ReadAhu(acadHandlesList[0], customerData);
          if (dataFromXrecord != null && dataFromXrecord.Length > 0)
          {
            // The record is parsed as a unit first so that `IsComponent` can be tested; a
            // component is then rebuilt from the same data as a `BelviLixAhuComponent`.
            BelviLixAhu belviLixAhu = BelviLixAhu.CreateAhu(dataFromXrecord);
            belviLixAhu.Handle = acadHandlesList[0];
            if (belviLixAhu.IsComponent && !only_unit)
            {
              selectedAhu = BelviLixAhuComponent.CreateAhu(dataFromXrecord);
              selectedAhu.Handle = acadHandlesList[0];
            }
            // A stored record without an application name takes the caller's customer data, so
            // later reads use the right xrecord names.
            if (string.IsNullOrEmpty(belviLixAhu.CustomerData.ApplicationName))
              belviLixAhu.CustomerData = customerData;
            if (belviLixAhu.IsComponent && selectedAhu != null && string.IsNullOrEmpty(selectedAhu.CustomerData.ApplicationName))
              selectedAhu.CustomerData = customerData;
            // Units, and any pick made while only units are allowed, read their child components
            // before being kept.
            if (!belviLixAhu.IsComponent || only_unit)
            {
              belviLixAhu.ReadChildComponents();
              selectedAhu = belviLixAhu;
            }
            // A component picked while only units are allowed is dropped here, so the loop prompts
            // again instead of returning it.
            if (belviLixAhu.IsComponent && only_unit)
              selectedAhu = null;
            if (selectedAhu != null)
            {
              MagiComUtils magiComUtilsInstance = MagiComUtils.GetMagiComUtilsInstance();
              // Attributes, connections, offset and the linked unit are only loaded when the
              // utilities instance exists and reports loaded for this argument; otherwise the
              // object is returned exactly as read from its xrecord.
              if (magiComUtilsInstance != null && magiComUtilsInstance.IsBelviLixLoaded(20130400))
              {
                try
                {
                  selectedAhu.LoadBelviLixAttributes();
                }
                catch (ApplicationException ex)
                {
                  if (viewOnly)
                  {
                    list.Add(selectedAhu);
                    return list;
                  }
                  throw ex;
                }
                // Connection data is gathered for units only; components skip it.
                if (!selectedAhu.IsComponent)
                  selectedAhu.GetDataFromConnections(separateInletAndOutlet);
                selectedAhu.GetOffset();
                // A linked unit is read and loaded the same way. Its `RelatedAhusHandle` is
                // pointed back at the picked object so each refers to the other, and it is added
                // to the list ahead of the picked object.
                if (!string.IsNullOrEmpty(selectedAhu.RelatedAhusHandle))
                {
                  string dataFromXrecord2 = BaseBelviLixAhu.ReadAhu(selectedAhu.RelatedAhusHandle, customerData);
                  if (dataFromXrecord2 != null && dataFromXrecord2.Length > 0)
                  {
                    BelviLixAhu belviLixAhu2 = BelviLixAhu.CreateAhu(dataFromXrecord2);
                    belviLixAhu2.Handle = selectedAhu.RelatedAhusHandle;
                    belviLixAhu2.ReadChildComponents();
                    belviLixAhu2.CustomerData = customerData;
                    belviLixAhu2.RelatedAhusHandle = selectedAhu.Handle;
                    try
                    {
                      belviLixAhu2.LoadBelviLixAttributes();
                    }
                    catch (ApplicationException ex)
                    {
                      if (viewOnly)
                      {
                        list.Add(belviLixAhu2);
                        return list;
                      }
                      throw ex;
                    }
                    belviLixAhu2.GetDataFromConnections(separateInletAndOutlet);
                    list.Add(belviLixAhu2);
                  }
                }
              }
              // Adding the resolved object and breaking is the only way out of the loop other than
              // cancelling or an early `viewOnly` return.
              list.Add(selectedAhu);
              break;
            }
          }
          else
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Selected object is not " + customerData.Customer + " part. Please, point out one of " + customerData.Customer + " part.");
        }
      }
      return list;
    }

    /// <summary>
    /// Each OK selection adds its systems to `airSides`. The loop ends on cancel, or on an empty
    /// selection once both a supply and an extract system are held. Whatever was collected, even
    /// after a cancel, is passed to `SetConfiguratorInputValues`, and the method returns true on
    /// every path that does not throw.
    /// </summary>
    public static bool GetAirFlowsAndPressureDrops(string prompt, PluginAhu ahu, CustomerData customerData, bool separateInletAndOutlet)
    {
      AirSides airSides = new AirSides();
      while (true)
      {
        SelectObjectsRetVal retVal = SelectObjectsRetVal.OK;
        AcadHandlesList acadHandlesList = ACADUtils.SelectObjects(customerData.ApplicationName + " " + prompt, ref retVal, true);
        // `&&` binds tighter than `||`, so cancel alone ends the loop while an empty selection
        // also needs both systems; for example, Enter after picking only supply ducts prompts
        // again.
        if (retVal == SelectObjectsRetVal.Cancelled || retVal == SelectObjectsRetVal.None && airSides.SupplyAirSide.SystemFound(EWA_SystemType.ST_Vent_Supply) && airSides.ExtractAirSide.SystemFound(EWA_SystemType.ST_Vent_Extract))
          break;
        if (retVal == SelectObjectsRetVal.OK && acadHandlesList.Count >= 0)
          GetDataFromACADObjects(acadHandlesList, ref airSides);
      }
      ahu.SetConfiguratorInputValues(airSides, separateInletAndOutlet);
      return true;
    }

    /// <summary>
    /// Works like `GetAirFlowsAndPressureDrops`, but the bend-aware reader also accepts elbows and
    /// checks that segments are ducts. The prompt is shown without the application-name prefix, and
    /// nothing is returned.
    /// </summary>
    public static void GetAirFlowsAndPressuresFromDuctsIncludeBends(string prompt, PluginAhu ahu, CustomerData customerData, bool separateInletAndOutlet)
    {
      AirSides airSides = new AirSides();
      while (true)
      {
        SelectObjectsRetVal retVal = SelectObjectsRetVal.OK;
        AcadHandlesList acadHandlesList = ACADUtils.SelectObjects(prompt, ref retVal, true);
        if (retVal == SelectObjectsRetVal.Cancelled || retVal == SelectObjectsRetVal.None && airSides.SupplyAirSide.SystemFound(EWA_SystemType.ST_Vent_Supply) && airSides.ExtractAirSide.SystemFound(EWA_SystemType.ST_Vent_Extract))
          break;
        if (retVal == SelectObjectsRetVal.OK && acadHandlesList.Count >= 0)
          GetDataFromACADObjectsIncludeBends(acadHandlesList, ref airSides);
      }
      ahu.SetConfiguratorInputValues(airSides, separateInletAndOutlet);
    }

    /// <summary>
    /// Reads the xrecord stored on the handle under the customer's application and variable names
    /// and deserializes it as JSON into `T`. An empty record yields `default(T)`, which is null for
    /// reference types.
    /// </summary>
    public static T GetAhuObjectByHandle<T>(string handle, CustomerData customerData)
    {
      T obj = default (T);
      string xrecord = XDataUtils.GetXrecord(handle, customerData.XRecordApplicationName, customerData.XRecordVariableName);
      if (xrecord.Length > 0)
        obj = JSonSerializeUtils.DeserializeObject<T>(xrecord);
      return obj;
    }

    /// <summary>
    /// Returns the ductwork systems followed by the heating systems, or an empty list when the
    /// utilities do not report as loaded.
    /// </summary>
    public static List<BelviLixProjectSystem> GetBelviLixSystems()
    {
      List<BelviLixProjectSystem> belviLixProjectSystemList = new List<BelviLixProjectSystem>();
      MagiComUtils magiComUtilsInstance = MagiComUtils.GetMagiComUtilsInstance();
      if (magiComUtilsInstance.IsBelviLixLoaded(20130400))
      {
        belviLixProjectSystemList = magiComUtilsInstance.GetSystems("ductwork");
        belviLixProjectSystemList.AddRange(magiComUtilsInstance.GetSystems("Heating"));
      }
      return belviLixProjectSystemList;
    }

    /// <summary>
    /// The first qualifying part of each system fixes that system's values, because parts whose
    /// system ID is already in `airSides` are skipped. Missing flow or pressure default to 0.0 and
    /// a missing system type to -1. Any exception in the loop becomes an `ApplicationException`
    /// asking for a flow summation, and systems added before the failure stay in `airSides`.
    /// </summary>
    private static void GetDataFromACADObjects(AcadHandlesList selected_handles, ref AirSides airSides)
    {
      MagiComUtils utilsInstance = MagiComUtils.GetMagiComUtilsInstance();
      try
      {
        for (int index = 0; index < selected_handles.Count; ++index)
        {
          string handle = selected_handles[index];
          string className = utilsInstance.GetPartAttribute<string>(handle, "/Part/Class/Name");
          string systemId = utilsInstance.GetPartAttribute<string>(handle, "/Part/System/ID", string.Empty);
          // A part passes if it is a pathway segment, which needs no type check, or a pathway
          // connector of the untyped-fitting type; the last clause only restricts connectors.
          if (!string.IsNullOrEmpty(className) && !airSides.ContainsSystem(systemId) && (className == "MAGIPathwayConnector" || className == "MAGIPathwaySegment") && (className != "MAGIPathwayConnector" || utilsInstance.IsPartOfType(handle, "EWAPART_UNTYPEDFITTING")))
          {
            double flow = utilsInstance.GetPartAttribute<double>(handle, "/Part/qv_SizingFlow/ls", 0.0);
            double pressureDropDouble = utilsInstance.GetPartAttribute<double>(handle, "/Part/p_SizingFlow/Pa", 0.0);
            EWA_SystemType systemType = utilsInstance.GetPartAttribute<EWA_SystemType>(handle, "/Part/System/Type/ID", (EWA_SystemType)(-1));
            airSides.AddSystem(systemId, systemType, flow, pressureDropDouble);
          }
        }
      }
      catch (Exception ex)
      {
        throw new ApplicationException("Airflow of the selected duct connection is zero or not calculated. Please calculate first the duct flow summation.");
      }
    }

    /// <summary>
    /// Same accumulation as `GetDataFromACADObjects`, but the part-type switch accepts connectors
    /// that are untyped fittings or elbows and segments that are ducts. Any other class is skipped.
    /// </summary>
    private static void GetDataFromACADObjectsIncludeBends(AcadHandlesList selectedHandles, ref AirSides airSides)
    {
      MagiComUtils utilsInstance = MagiComUtils.GetMagiComUtilsInstance();
      try
      {
        for (int index = 0; index < selectedHandles.Count; ++index)
        {
          string handle = selectedHandles[index];
          string className = utilsInstance.GetPartAttribute<string>(handle, "/Part/Class/Name");
          string systemId = utilsInstance.GetPartAttribute<string>(handle, "/Part/System/ID", string.Empty);
          if (!string.IsNullOrEmpty(className) && !airSides.ContainsSystem(systemId))
          {
            bool include;
            switch (className)
            {
              case "MAGIPathwayConnector":
                include = utilsInstance.IsPartOfType(handle, "EWAPART_UNTYPEDFITTING") || utilsInstance.IsPartOfType(handle, "EWAPART_ELBOW");
                break;
              case "MAGIPathwaySegment":
                include = utilsInstance.IsPartOfType(handle, "EWAPART_DUCT");
                break;
              default:
                include = false;
                break;
            }
            if (include)
            {
              double flow = utilsInstance.GetPartAttribute<double>(handle, "/Part/qv_SizingFlow/ls", 0.0);
              double pressureDropDouble = utilsInstance.GetPartAttribute<double>(handle, "/Part/p_SizingFlow/Pa", 0.0);
              EWA_SystemType systemType = utilsInstance.GetPartAttribute<EWA_SystemType>(handle, "/Part/System/Type/ID", (EWA_SystemType)(-1));
              airSides.AddSystem(systemId, systemType, flow, pressureDropDouble);
            }
          }
        }
      }
      catch (Exception ex)
      {
        throw new ApplicationException("Airflow of the selected duct connection is zero or not calculated. Please calculate first the duct flow summation.");
      }
    }

    /// <summary>
    /// Prompts until a selection contains a straight duct or bend, or the user cancels. The values
    /// come from the last qualifying part in that selection. They are written to the device only
    /// when one was found and the device is not null, and the found flag is returned.
    /// </summary>
    public static bool GetDataFromDuctOrBend(string prompt, PluginDevice device, CustomerData customerData, bool separateInletAndOutlet)
    {
      bool straightOrBendFound = false;
      DeviceShape shape = DeviceShape.RoundDuct;
      double width = 0.0;
      double height = 0.0;
      double diameter = 0.0;
      double airFlow_ls = 0.0;
      string sounds_dB = string.Empty;
      while (!straightOrBendFound)
      {
        SelectObjectsRetVal retVal = SelectObjectsRetVal.OK;
        AcadHandlesList acadHandlesList = ACADUtils.SelectObjects(customerData.ApplicationName + " " + prompt, ref retVal, true);
        if (retVal == SelectObjectsRetVal.Cancelled || retVal == SelectObjectsRetVal.None && straightOrBendFound)
          break;
        if (retVal == SelectObjectsRetVal.OK && acadHandlesList.Count >= 0)
          GetDataFromACADObjects(ref straightOrBendFound, ref shape, ref width, ref height, ref diameter, ref airFlow_ls, ref sounds_dB, acadHandlesList);
      }
      if (device != null && straightOrBendFound)
      {
        // The shape is stored as the integer value of the `DeviceShape` enum.
        device.Properties.SetPropertyValue<int>("Shape_ID", (int) shape);
        device.Properties.SetPropertyValue<double>("Width_mm", width);
        device.Properties.SetPropertyValue<double>("Height_mm", height);
        device.Properties.SetPropertyValue<double>("Diameter_mm", diameter);
        device.Properties.SetPropertyValue<double>("AirFlow_ls", airFlow_ls);
        device.Properties.SetPropertyValue<string>("Sounds_dB", sounds_dB);
      }
      return straightOrBendFound;
    }

    /// <summary>
    /// Unlike `GetDataFromDuctOrBend`, an empty selection also ends the loop. A `DuctData` is
    /// always returned; when nothing was found it holds the starting values, meaning round duct,
    /// zero sizes and flow, and an empty sound string.
    /// </summary>
    public static BelviLix.Plugins.Models.Ventilation.DuctData ReadDuctData(string applicationName, string prompt)
    {
      BelviLix.Plugins.Models.Ventilation.DuctData ductData = new BelviLix.Plugins.Models.Ventilation.DuctData();
      bool straightOrBendFound = false;
      DeviceShape shape = DeviceShape.RoundDuct;
      double width = 0.0;
      double height = 0.0;
      double diameter = 0.0;
      double airFlow_ls = 0.0;
      string sounds_dB = string.Empty;
      while (!straightOrBendFound)
      {
        SelectObjectsRetVal retVal = SelectObjectsRetVal.OK;
        AcadHandlesList acadHandlesList = ACADUtils.SelectObjects(applicationName + " " + prompt, ref retVal, true);
        if (retVal == SelectObjectsRetVal.Cancelled || retVal == SelectObjectsRetVal.None)
          break;
        if (retVal == SelectObjectsRetVal.OK && acadHandlesList.Count >= 0)
          GetDataFromACADObjects(ref straightOrBendFound, ref shape, ref width, ref height, ref diameter, ref airFlow_ls, ref sounds_dB, acadHandlesList);
      }
      ductData.DuctType = (int) shape;
      ductData.Width_mm = width;
      ductData.Height__mm = height;
      ductData.Diameter_mm = diameter;
      ductData.AirFlow_ls = airFlow_ls;
      ductData.Sounds_dB = sounds_dB;
      return ductData;
    }

    private static void GetDataFromACADObjects(ref bool supplyFound, ref bool outdoorFound, ref bool extractFound, ref bool exhaustFound, ref double supplyAirFlow_ls, ref double extractAirFlow_ls, ref double supplyPressureDrop_Pa, ref double outdoorPressureDrop_Pa, ref double extractPressureDrop_Pa, ref double exhaustPressureDrop_Pa, ref string supplySystemID, ref string outdoorSystemID, ref string extractSystemID, ref string exhaustSystemID, AcadHandlesList selected_handles, bool separateInletAndOutlet)
    {
      MagiComUtils utilsInstance = MagiComUtils.GetMagiComUtilsInstance();
      try
      {
        for (int index = 0; index < selected_handles.Count; ++index)
        {
          string handle = selected_handles[index];
          string className = utilsInstance.GetPartAttribute<string>(handle, "/Part/Class/Name");
          if (!string.IsNullOrEmpty(className) && className == "MAGIPathwayConnector" && utilsInstance.IsPartOfType(handle, "EWAPART_UNTYPEDFITTING"))
          {
            double airFlow = utilsInstance.GetPartAttribute<double>(handle, "/Part/qv_SizingFlow/ls", 0.0);
            double pressureDrop = utilsInstance.GetPartAttribute<double>(handle, "/Part/p_SizingFlow/Pa", 0.0);
            EWA_SystemType systemType = utilsInstance.GetPartAttribute<EWA_SystemType>(handle, "/Part/System/Type/ID", (EWA_SystemType)(-1));
            string systemId = utilsInstance.GetPartAttribute<string>(handle, "/Part/System/ID", string.Empty);
            switch (systemType)
            {
              case EWA_SystemType.ST_Vent_Supply:
                if (!supplyFound)
                {
                  supplySystemID = systemId;
                  supplyAirFlow_ls = Math.Max(airFlow, supplyAirFlow_ls);
                  if (separateInletAndOutlet)
                    supplyPressureDrop_Pa = Math.Abs(pressureDrop);
                  else
                    supplyPressureDrop_Pa += Math.Abs(pressureDrop);
                  supplyFound = true;
                }
                break;
              case EWA_SystemType.ST_Vent_Outdoor:
                if (!outdoorFound)
                {
                  outdoorSystemID = systemId;
                  supplyAirFlow_ls = Math.Max(airFlow, supplyAirFlow_ls);
                  if (separateInletAndOutlet)
                    outdoorPressureDrop_Pa = Math.Abs(pressureDrop);
                  else
                    supplyPressureDrop_Pa += Math.Abs(pressureDrop);
                  outdoorFound = true;
                }
                break;
              case EWA_SystemType.ST_Vent_Extract:
                if (!extractFound)
                {
                  extractSystemID = systemId;
                  extractAirFlow_ls = Math.Max(airFlow, extractAirFlow_ls);
                  if (separateInletAndOutlet)
                    extractPressureDrop_Pa = Math.Abs(pressureDrop);
                  else
                    extractPressureDrop_Pa += Math.Abs(pressureDrop);
                  extractFound = true;
                }
                break;
              case EWA_SystemType.ST_Vent_Exhaust:
                if (!exhaustFound)
                {
                  exhaustSystemID = systemId;
                  extractAirFlow_ls = Math.Max(airFlow, extractAirFlow_ls);
                  if (separateInletAndOutlet)
                    exhaustPressureDrop_Pa = Math.Abs(pressureDrop);
                  else
                    extractPressureDrop_Pa += Math.Abs(pressureDrop);
                  exhaustFound = true;
                }
                break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        throw new ApplicationException("Airflow of the selected duct connection is zero or not calculated. Please calculate first the duct flow summation.");
      }
    }

    /// <summary>
    /// Elbow connectors take width and height from their first connection's duct size, and only
    /// rectangular elbows change the shape. Duct segments set the shape to rectangular or round and
    /// take width and height from the part itself. Any other part is skipped. Diameter, flow and
    /// sound are read for every qualifying part, so with several in one selection the last one's
    /// values remain. The found flag is only ever set to true here, never cleared.
    /// </summary>
    private static void GetDataFromACADObjects(ref bool straightOrBendFound, ref DeviceShape shape, ref double width, ref double height, ref double diameter, ref double airFlow_ls, ref string sounds_dB, AcadHandlesList selected_handles)
    {
      MagiComUtils utilsInstance = MagiComUtils.GetMagiComUtilsInstance();
      bool bendFound = false;
      bool ductFound = false;
      try
      {
        for (int index = 0; index < selected_handles.Count; ++index)
        {
          string handle = selected_handles[index];
          string className = utilsInstance.GetPartAttribute<string>(handle, "/Part/Class/Name");
          if (!string.IsNullOrEmpty(className))
          {
            bool isRectangular = utilsInstance.IsPartRectangular(handle);
            if (className == "MAGIPathwayConnector" && utilsInstance.IsPartOfType(handle, "EWAPART_ELBOW"))
            {
              bendFound = true;
              if (isRectangular)
                shape = DeviceShape.RectangularBend;
              // The integer attribute is widened to the double `width`; a missing value gives 0.
              width = utilsInstance.GetPartAttribute<int>(handle, "/Part/Connection[0]/DuctSize/Width", 0);
              height = utilsInstance.GetPartAttribute<int>(handle, "/Part/Connection[0]/DuctSize/Height", 0);
            }
            else
            {
              if (className != "MAGIPathwaySegment" || !utilsInstance.IsPartOfType(handle, "EWAPART_DUCT"))
                continue;
              ductFound = true;
              if (isRectangular)
                shape = DeviceShape.RectangularDuct;
              else
                shape = DeviceShape.RoundDuct;
              width = utilsInstance.GetPartAttribute<int>(handle, "/Part/Width", 0);
              height = utilsInstance.GetPartAttribute<int>(handle, "/Part/Height", 0);
            }
            diameter = utilsInstance.GetPartAttribute<int>(handle, "/Part/Diameter", 0);
            // The flag turns true only after a qualifying elbow or duct has been read; the
            // caller's loop stops on it.
            straightOrBendFound = bendFound || ductFound;
            // A failure reading flow or sound is ignored, leaving the earlier values, so a part
            // without sizing data still counts as found; other failures become an
            // `ApplicationException`.
            try
            {
              airFlow_ls = utilsInstance.GetPartAttribute<double>(handle, "/Part/qv_SizingFlow/ls", 0.0);
              sounds_dB = utilsInstance.GetPartAttribute<string>(handle, "/Part/Sound/Incoming/dB", string.Empty);
            }
            catch (Exception ex)
            {
            }
          }
        }
      }
      catch (Exception ex)
      {
        throw new ApplicationException("Airflow of the selected duct or bend is zero or not calculated. Please calculate first the duct flow summation.");
      }
    }


    private static void SetSystemID(PluginAhu ahu, string systemID, string systemType)
    {
      if (string.IsNullOrEmpty(systemID))
        return;
      List<AhuConnection> ahuConnectionList = null;
      if (ahu != null && ahu.Connections != null)
        ahuConnectionList = ahu.Connections.FindAll(conn => conn.ID == systemID);
      if (ahuConnectionList.Count == 0)
        ahu.Connections.Add(new AhuConnection(systemID, systemType, systemID, 0.0, 0.0, new Point3D(), new Vector3D(), new Vector3D(), "duct"));
      else
        ahuConnectionList.ForEach(conn => conn.SystemID = systemID);
    }
  }
}
