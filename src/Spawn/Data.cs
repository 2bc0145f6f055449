/*
 * The shape of one spawns.yaml entry as the yaml reader fills it. Each StringList stays null when
 * its field is absent.
 */
using ExpandWorldData.Service;

namespace ExpandWorldData.Spawn;

/// <summary>One spawns.yaml entry: a spawner and its extra conditions.</summary>
public class Data
{
    public string name = "";
    public string prefab = "";
    public StringList? requiredGlobalKeys;
    public StringList? forbiddenGlobalKeys;
    public StringList? requiredEnvironments;
    public StringList? forbiddenEnvironments;
    public StringList? requiredLocations;
    public StringList? forbiddenLocations;
    public StringList? requiredObjects;
    public StringList? forbiddenObjects;
}
