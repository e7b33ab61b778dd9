/// <summary>
/// One Yarn variable as QuatelixVariableStorage keeps it: its "$" name, its type name and its value.
/// </summary>
[System.Serializable]
public class variableInfo
{
    public string YarnName;
    public string Type;
    public object Value;
}
