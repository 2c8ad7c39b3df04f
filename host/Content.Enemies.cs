// Content of [enemies]: the mutant prefabs, by size.
public static partial class Content {
  public static AIPlayer[] Mutants => Once("Mutants", () => new AIPlayer[0]);
}
