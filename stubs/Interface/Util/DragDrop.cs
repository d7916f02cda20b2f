// Stand-in for the Evvinor host (Evvinor.Interface.Util): the objects that carry a drag and drop between plug-ins.
using System;
using System.Collections.Generic;
using Evvinor.Interface.Multimedia;

namespace Evvinor.Interface.Util
{
    public enum DragFromType
    {
        FromPC,
        FromDevice,
        StandAloneEvvinor,
        StandAloneEvvinorDevice
    }

    public interface IDropCallBackObject
    {
        DragFromType DragFrom { get; }
        Action<IEnumerable<string>> FileRegisterCallback { get; set; }
        object CallbackParam { get; set; }
        bool DoDrop();
    }

    public interface IDragInfoObject
    {
        EContentsType DragContentsType { get; }
    }
}
