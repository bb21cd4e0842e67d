using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewPlayerPassesSplashAndSeesRegisterWithNickField()
    {
        GameSession.Start(GameSession.NewDataFolder(), "Register");

        Assert.NotNull(Object.FindObjectOfType<LoginManager>());
        Assert.NotNull(Simulation.Find("Canvas/nickInputField"));
        Assert.True(Simulation.Find("Canvas/nickInputField").activeInHierarchy);
    }
}
