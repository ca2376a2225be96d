using System;

/// <summary>One alias as the alias manager lists it: the alias, the component it names and where that sits.</summary>
public class AliasEntry
{
    public string Alias;
    public Guid ComponentGuid;
    public string ComponentName;
    public string Category;
}

/// <summary>One alias of the command-line popup: the alias and the component it places.</summary>
public class CommandAliasEntry
{
    public string Alias;
    public Guid ComponentGuid;
    public string ComponentName;
}
