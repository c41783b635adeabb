/// <summary>
/// Chaperone data shared through ViveData; nothing reads a member of it yet.
/// </summary>
public class ChaperoneData
{
}
