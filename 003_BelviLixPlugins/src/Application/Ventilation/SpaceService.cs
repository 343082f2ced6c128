using System.Collections.Generic;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// Selects rooms and places, updates and deletes the products of a room on a CAD platform. The platform
    /// classes derive from this one; the base has no drawing to work on and returns no results.
    /// </summary>
    public class SpaceService
    {
        /// <summary>
        /// Lets the user select a room and reads the products in it.
        /// </summary>
        /// <param name="prompt">Prompt message to the user.</param>
        /// <param name="singleOnly">Is selection of only single object allowed.</param>
        /// <param name="selType">Room selection type.</param>
        /// <param name="roomHeight">Height of the room.</param>
        /// <returns>Space project holding the room, or null.</returns>
        public virtual SpaceProject SpaceSelection(string prompt, bool singleOnly = false, RoomSelectionType selType = RoomSelectionType.SPACENOTSELECT, double roomHeight = 0.0)
        {
            return null;
        }

        /// <summary>
        /// Places a device into the room.
        /// </summary>
        /// <param name="space">Room of the device.</param>
        /// <param name="airDevice">Product of the device.</param>
        /// <param name="productInstance">Position, variant and system of the device.</param>
        /// <param name="ventilationService">Service to handle ventilation objects.</param>
        /// <returns>An empty string.</returns>
        public virtual string PlaceAirDevice(Space space, AirDevice airDevice, ProductInstance productInstance, VentilationService ventilationService)
        {
            return string.Empty;
        }

        /// <summary>
        /// Writes the changed air flow and data of a device of the room.
        /// </summary>
        /// <param name="origInst">Device as it was read.</param>
        /// <param name="newInst">Device as changed by the user.</param>
        /// <param name="newDevice">Product of the device.</param>
        /// <param name="ventilationService">Service to handle ventilation objects.</param>
        /// <param name="space">Room of the device.</param>
        /// <returns>An empty string.</returns>
        public virtual string UpdateDevice(AirDeviceInstance origInst, AirDeviceInstance newInst, AirDevice newDevice, VentilationService ventilationService, Space space)
        {
            return string.Empty;
        }

        /// <summary>
        /// Replaces a device of the room by deleting it and placing the new one.
        /// </summary>
        /// <param name="space">Room of the device.</param>
        /// <param name="origInstance">Device to be replaced.</param>
        /// <param name="newInstance">Device to be placed.</param>
        /// <param name="newDevice">Product of the new device.</param>
        /// <param name="ventilationService">Service to handle ventilation objects.</param>
        /// <returns>The result of the placement, or an empty string.</returns>
        public virtual string ReplaceDevice(Space space, ProductInstance origInstance, ProductInstance newInstance, AirDevice newDevice, VentilationService ventilationService)
        {
            if (DeleteDevice(space, origInstance))
            {
                return PlaceAirDevice(space, newDevice, newInstance, ventilationService);
            }

            return string.Empty;
        }

        /// <summary>
        /// Deletes a device of the room.
        /// </summary>
        /// <param name="space">Room of the device.</param>
        /// <param name="productInstance">Device to be deleted.</param>
        /// <returns>True if the device was deleted.</returns>
        public virtual bool DeleteDevice(Space space, ProductInstance productInstance)
        {
            return false;
        }

        /// <summary>
        /// Shows the products of a space project to the user.
        /// </summary>
        /// <param name="customerSpaceProject">Space project holding the rooms and products.</param>
        /// <param name="viewConfig">View configuration.</param>
        /// <param name="selectedSystems">Systems chosen by the user, or null.</param>
        /// <param name="settings">Platform settings.</param>
        /// <returns>True if the user accepted the view.</returns>
        public virtual bool ShowInsertProductsView(SpaceProject customerSpaceProject, object viewConfig = null, List<BelviLixProjectSystem> selectedSystems = null, PlatformSettings settings = null)
        {
            return false;
        }
    }
}
