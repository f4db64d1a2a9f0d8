/// <summary>
/// Names offered as choices by a StringOptionsContainer field that points at this object.
/// </summary>
public interface IContainStringValuesList
{
    string[] getEnumValues { get; }
}
