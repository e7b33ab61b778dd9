/// <summary>
/// Item data held by ItemDefinition.
/// </summary>
[System.Serializable]
public class DeconstructingMats
{
}
