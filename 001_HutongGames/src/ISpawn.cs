/// <summary>
/// Something the level can ask to spawn its object again, e.g. on a puzzle reset.
/// </summary>
public interface ISpawn
{
	void Spawn();
}
