using Xunit;

namespace belreren.Tests
{
    /// <summary>Tests that change HOME run one at a time.</summary>
    [CollectionDefinition("Home", DisableParallelization = true)]
    public class HomeCollection { }
}
