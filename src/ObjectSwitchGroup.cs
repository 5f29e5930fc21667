using UnityEngine;
using System.Collections.Generic;

public class ObjectSwitchGroup : MonoBehaviour {
    public List<ObjectSwitch> members = new List<ObjectSwitch>();

    public void SetOn(ObjectSwitch member) {
        // Others go off first so objects shared between members end up shown.
        foreach (ObjectSwitch m in members) {
            if (m != member) {
                m.IsOn = false;
            }
        }
        member.IsOn = true;
    }
}
