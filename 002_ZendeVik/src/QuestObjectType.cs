/// <summary>
/// Identifies quest objects and characters, with None as the final value, 12.
/// </summary>
public enum QuestObjectType
{
    Fridge = 0,
    Meat = 1,
    Cooker = 2,
    Table = 3,
    Jimmy = 4,
    Mary = 5,
    Dot = 6,
    John = 7,
    Bed = 8,
    Exterior_HomeDoor = 9,
    Basement = 10,
    RitualCircle = 11,
    None = 12
}
