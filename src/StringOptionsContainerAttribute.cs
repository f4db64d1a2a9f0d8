/*
 * Holds only data for editor code: a field name and the label shown for no selection.
 */
using UnityEngine;

public class StringOptionsContainerAttribute : PropertyAttribute
{
  public string dataField;
  public string noneLabel="<None>";
}
