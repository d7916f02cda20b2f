/*
 * Connects the podcast view model to the GongSolutions WPF drag-and-drop framework in both
 * directions. A drag started here wraps the selected podcasts in a DropCallBackObject inside a
 * DataObject, tagged with this device's name. On the receiving side, DragOver accepts PC drags and
 * drags from other devices. Drop picks a destination storage, either at once or through a popup
 * menu, and DropAction then hands the payload back to the dragged object, which performs the copy
 * itself. The payload therefore carries both the data and the operation that moves it.
 */
using System;
using System.Collections.Generic;
using GongSolutions.Wpf.DragDrop;
using System.Windows;
using Evvinor.Interface.Util;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Device;
using Evvinor.Plugin.DevicePodcast.Model;
using Evvinor.Locale.Resources;
using System.Windows.Controls;

namespace Evvinor.Plugin.DevicePodcast
{
    public class PodcastDragAndDropHelper : IDropTarget, IDragSource
    {
        private DevicePodcastVM _devicePodcastVM;
        public PodcastDragAndDropHelper(DevicePodcastVM vm)
        {
            this._devicePodcastVM = vm;
        }

        #region IDropTarget Members

        /// <summary>
        /// Only a DataObject that holds an IDropCallBackObject is accepted; anything else shows the
        /// no-drop effect.
        /// </summary>
        public void DragOver(DropInfo dropInfo)
        {
            DataObject doData = dropInfo.Data as DataObject;
            if (doData == null)
            {
                dropInfo.Effects = System.Windows.DragDropEffects.None;
                return;
            }
            IDropCallBackObject dropCallbackObj = doData.GetData(typeof(IDropCallBackObject)) as IDropCallBackObject;
            if (dropCallbackObj == null)
            {
                dropInfo.Effects = System.Windows.DragDropEffects.None;
                return;
            }

            // Drags from a device carry that device's name in CallbackParam. A missing name, or
            // the same name as this device, refuses the drop, so items are not copied back onto
            // the device they came from.
            if (dropCallbackObj.DragFrom != DragFromType.FromPC)
            {
                if (dropCallbackObj.CallbackParam == null)
                {
                    dropInfo.Effects = System.Windows.DragDropEffects.None;
                    return;
                }
                string deviceNameFrom = dropCallbackObj.CallbackParam as string;
                // string.Equals returns false for null, so a CallbackParam that is not a string
                // falls through to Copy.
                if(this._devicePodcastVM.Plugin.DeviceHelper.DeviceName.Equals(deviceNameFrom))
                {
                    dropInfo.Effects = System.Windows.DragDropEffects.None;
                    return;
                }
            }
            
            dropInfo.Effects = System.Windows.DragDropEffects.Copy;
        }

        /// <summary>
        /// With a single storage the drop runs at once; otherwise the choice is deferred to a popup
        /// menu, and the drop finishes later in MenuOnClick.
        /// </summary>
        public void Drop(DropInfo dropInfo)
        {
            if (_devicePodcastVM.IsOneMemory)//only one. single device and single storage or Only PC.
            {
                IDeviceConnectionInfo conn = null;
                // When only one memory exists, an external volume is chosen over internal memory
                // if it is present.
                if (_devicePodcastVM.IsExistExternalMemory_1)
                {
                    conn = _devicePodcastVM.DeviceOperator.DevInfo_External_1;
                }
                else
                {
                    conn = _devicePodcastVM.DeviceOperator.DevInfo_Internal;
                }
                this.DropAction(dropInfo, conn);
            }
            else//Multi Memory. memory popup needed.
            {
                ContextMenu menu = new ContextMenu();
                List<IDeviceConnectionInfo> conns = _devicePodcastVM.DeviceOperator.GetAvaliableConnections();
                // External physical volumes are numbered in list order, so two cards show as [1]
                // and [2]; internal and MSC entries do not advance the counter.
                int nExternalCount = 1;
                MenuItem item;
                foreach (IDeviceConnectionInfo conn in conns)
                {
                    item = new MenuItem();
                    if (conn.ConnectionMode == ConnectionMode.Physical)
                    {
                        if (conn.VolumeInfo == VolumeInfo.Internal)
                        {
                            item.Header = Res.MNU_InternalMemory;
                        }
                        else if (conn.VolumeInfo == VolumeInfo.External)
                        {
                            item.Header = Res.MNU_ExteriorMemory + " [" + nExternalCount + "]";
                            ++nExternalCount;
                        }
                    }
                    else if (conn.ConnectionMode == ConnectionMode.MSC)
                    {
                        item.Header = conn.Drive;
                    }
                    // Each item stores the DropInfo and its connection, because the click arrives
                    // after Drop has already returned.
                    item.Tag = new object[] { dropInfo, conn };

                    menu.Items.Add(item);
                }
                // A single handler on the menu catches the routed Click event from every item.
                menu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(this.MenuOnClick));
                menu.IsOpen = true;                
            }
        }

       private void MenuOnClick(object sender, RoutedEventArgs args)
       {
            // Source is the clicked MenuItem, whose Tag was filled in when the menu was built.
            MenuItem selectedItem = args.Source as MenuItem;
            object[] itemTag = selectedItem.Tag as object[];
            DropInfo dropInfo = itemTag[0] as DropInfo;
            IDeviceConnectionInfo conn = itemTag[1] as IDeviceConnectionInfo;

            DropAction(dropInfo, conn);
        }

        /// <summary>
        /// Re-reads the payload and lets it perform the copy to conn; returns silently if the data
        /// is not a drop object.
        /// </summary>
        private void DropAction(DropInfo dropInfo, IDeviceConnectionInfo conn)
        {
            DataObject doData = dropInfo.Data as DataObject;
            if (doData == null)
            {
                return;
            }
            IDropCallBackObject dropCallbackObj = doData.GetData(typeof(IDropCallBackObject)) as IDropCallBackObject;
            if (dropCallbackObj == null)
            {
                return;
            }
            if (dropCallbackObj.DragFrom == DragFromType.FromPC)
            {
                // A PC-origin object learns its destination only through CallbackParam, so this
                // must be set before DoDrop runs.
                dropCallbackObj.CallbackParam = conn;
                dropCallbackObj.FileRegisterCallback = FileRegisterCallback;
                dropCallbackObj.DoDrop();
            }
            else if (dropCallbackObj.DragFrom == DragFromType.FromDevice)
            {
                // Device-origin payloads of any other class are ignored; only this class's
                // DropCallBackObject can paste into a device view model.
                DropCallBackObject podcastDropObj = dropCallbackObj as DropCallBackObject;
                if (podcastDropObj == null) return;
                podcastDropObj.DoDropToDevice(conn, this._devicePodcastVM);
            }
        }

        /// <summary>
        /// Assigned to PC-origin drop objects as the callback that receives the list of transferred
        /// files.
        /// </summary>
        public void FileRegisterCallback(IEnumerable<string> fileList)
        {
            
        }


        #endregion

        #region IDragSource Members

        /// <summary>
        /// A drag starts only once the mouse has moved more than half the source item's width or
        /// height from where the press began; for a 200 by 40 item that means more than 100
        /// horizontally or 20 vertically. Until then dragInfo.Data stays unset and no drag happens.
        /// A null selection or a non-FrameworkElement source also ends the method here.
        /// </summary>
        void IDragSource.StartDrag(DragInfo dragInfo)
        {
            PodcastDataCollection dataCollection = this._devicePodcastVM.GetPodcastDataObject();
            if(dataCollection == null)
            {
                return;
            }

            Point currentPosition = System.Windows.Input.Mouse.GetPosition(null);
            double xDiff = Math.Abs(dragInfo.DragStartPosition.X - currentPosition.X);
            double yDiff = Math.Abs(dragInfo.DragStartPosition.Y - currentPosition.Y);

            FrameworkElement element = dragInfo.VisualSourceItem as FrameworkElement;
            if (element == null)
            {
                return;
            }

            double xRange = element.ActualWidth / 2.0;
            double yRange = element.ActualHeight / 2.0;

            if (xDiff > xRange || yDiff > yRange)
            {
                IDropCallBackObject dropCallbackObj = new DropCallBackObject(this._devicePodcastVM, dataCollection);
                // The device name lets DragOver on the target refuse drops back onto this same
                // device.
                dropCallbackObj.CallbackParam = this._devicePodcastVM.Plugin.DeviceHelper.DeviceName;

                DataObject dragData = new DataObject();
                dragData.SetData(typeof(IDropCallBackObject), dropCallbackObj);
                dragInfo.Data = dragData;

                // All effects are offered here; the target narrows them to Copy or None.
                dragInfo.Effects = System.Windows.DragDropEffects.All;
            }
        }

        #endregion

        /// <summary>
        /// Drag payload that can deliver its podcasts either to a PC folder or to another device's
        /// view. The view model and data fields are NonSerialized, so serializing this object
        /// leaves them out.
        /// </summary>
        [Serializable]
        public class DropCallBackObject : IDropCallBackObject, IDragInfoObject
        {
            [NonSerialized]
            private DevicePodcastVM _devicePodcastVM;
            [NonSerialized]
            private PodcastDataCollection _data;

            public DropCallBackObject(DevicePodcastVM vm, PodcastDataCollection data)
            {
                _devicePodcastVM = vm;
                _data = data;
            }

            #region IDropCallBackObject Members

            /// <summary>
            /// Always FromDevice, which makes DropAction route this object to DoDropToDevice.
            /// </summary>
            public DragFromType DragFrom { get { return DragFromType.FromDevice; } }
            public Action<IEnumerable<string>> FileRegisterCallback { get; set; }
            public object CallbackParam { get; set; }

            /// <summary>
            /// Saves the dragged items into a Podcast subfolder of the default PC folder and
            /// reports completion through TransferFinishCallback; returns true whatever the
            /// transfer's outcome.
            /// </summary>
            public bool DoDrop() // PC
            {
                string targetFolder = PathStringHelper.AppendPath(this._devicePodcastVM.DefaultPCFolder, "Podcast");
                this._devicePodcastVM.DeviceOperator.SaveToPC(this._data, targetFolder, new Evvinor.Plugin.DevicePodcast.DeviceOp.DeviceOperatorBase.TransferEndCallback(TransferFinishCallback));
                return true;
            }

            public bool DoDropToDevice(IDeviceConnectionInfo destinationConnInfo, DevicePodcastVM targetVM)
            {
                // The target view model, not the source one, performs the paste, using the
                // collection converted into the PodcastDataObject shape it expects.
                targetVM.PasteAction(destinationConnInfo, (PodcastDataObject)new Converters.PodcastCollectionToPodcastDataObjet().Convert(this._data, null, null, null));
                return true;
            }
            /// <summary>
            /// Passes the transferred file list to the FileRegisterCallback set by the drop target,
            /// if one was set.
            /// </summary>
            private void TransferFinishCallback(List<string> transferredFileList)
            {
                if (this.FileRegisterCallback != null)
                {
                    this.FileRegisterCallback(transferredFileList);
                }
                
            }
            #endregion

            #region IDragInfoObject Members

            public EContentsType DragContentsType { get { return EContentsType.ECT_PODCAST; } }
            #endregion


        }
    }
}
