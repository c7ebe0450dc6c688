// The start's jobs: reaching the main menu, slicing a launched object, a game ending in game over.
using UnityEngine;
using Xunit;

public class GameTests
{
	[Fact]
	public void TheStartReachesTheMainMenu()
	{
		Play.Start();
		Assert.Equal("game", EngineHost.LoadedScene);
		Assert.Equal("MainMenu", Play.Menu);
		// Only errors whose text mentions ImageMapManager are allowed here. Any other error logged
		// during the start makes the list non-empty and fails the check.
		Assert.Empty(EngineHost.Errors.FindAll(e => !e.Contains("ImageMapManager")));
	}

	[Fact]
	public void ASwipeCutsALaunchedObjectAndDicingScoresItsSlices()
	{
		Game game = Play.Start();
		Play.StartMode(Game.GameMode.Training);
		SliceableObject veggie = Play.WaitForObject(o => true);
		Play.Cut(veggie);
		Assert.False(veggie.IsWhole);
		// The single cut scores 1.
		Assert.Equal(1, game.Score);

		// A quarter second passes before the slices are collected. The slices are the indexed
		// objects whose root object is the cut veggie.
		EngineHost.RunSeconds(0.25f);
		Play.Cut(Play.Indexed().FindAll(p => p.GetRootObject() == veggie));
		Assert.True(veggie.IsDiced);
		// Dicing those slices raises the total from 1 to 6, written as 1 + 2 + 3.
		Assert.Equal(1 + 2 + 3, game.Score);
	}

	[Fact]
	public void ASamuraiGameEndsInGameOverWhenTheVeggiesFall()
	{
		Game game = Play.Start();
		Play.StartMode(Game.GameMode.Samurai);
		Assert.Equal("Playing", Play.Menu);
		EngineHost.RunSeconds(30f);
		Assert.Equal("GameOver", Play.Menu);
		Assert.Equal(0, game.ActiveLogic.LivesRemaining);
		Assert.Contains("Score - 0", ((StringInfo)Play.Field(game.Interface, "gameOverStatsString")).Text);
	}
}
