/*
 * Holds the user waste zones, the disabled lane numbers and an order part of a scan workflow as an
 * XML-serialized object.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using TubeSystem.Objects;
using TubeStorage.Xml;
using TubeBase;

namespace TubeWorkflowEditor
{
    [CustomXmlSerializationOptionsAttribute(false, true, false)]
    public class TubeScanWorkflow
	{
        public List<nqUserWasteZone> UserWasteZones;
        public int[] UserDisabledLanes;
        public RollTicket OrderPart;
    }
}
