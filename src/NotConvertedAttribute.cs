/// <summary>
/// Marks a type that the level data conversion leaves out (editor-only data).
/// </summary>
[System.AttributeUsage(System.AttributeTargets.All)]
public class NotConvertedAttribute : System.Attribute
{
}
