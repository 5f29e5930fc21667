using UnityEngine;

// Marks a serialized field as shown but not editable in the inspector; no effect at run time.
public class ReadOnlyAttribute : PropertyAttribute {
}
