using System.Collections;
using Belviro.Core;
using CoreBehaviour.SharedDllSourceCode.CoreBehaviour;
using Belviro.GameEvents;
using UnityEngine;
using Xunit;

public enum TestGameEvent { Show, Hide }

public class SlowService : SingletonBehaviour
{
	public override IEnumerator CoroutineInitialise()
	{
		WaitingFor.SetIsWaitingFor<SlowService>();
		for (int frame = 0; frame < 5; ++frame)
		{
			yield return null;
		}
		IsReady = true;
	}
}

public class DependentService : SingletonBehaviour
{
	public override IEnumerator CoroutineInitialise()
	{
		WaitingFor.SetIsWaitingFor<SlowService>();
		while (!SingletonManager.IsReady<SlowService>())
		{
			yield return null;
		}
		IsReady = true;
	}
}

public class FrameworkTests
{
	[Fact]
	public void ServicesThatWaitBecomeReadyInOrderAndAreCounted()
	{
		World.Fresh();
		GameObject system = new GameObject("System");
		DependentService dependent = system.AddComponent<DependentService>();
		SlowService slow = system.AddComponent<SlowService>();

		Assert.Equal(2, SingletonManager.GetTotalNumberOfServices());
		Engine.RunFrames(2);
		Assert.False(dependent.IsReady);
		Assert.Equal("SlowService", dependent.WaitingFor.GetIsWaitingFor());
		Assert.False(SingletonManager.AllServicesReady());

		Assert.True(Engine.RunUntil(() => slow.IsReady, 20));
		Engine.RunFrames(2);
		int ready = 0;
		SingletonManager.IterateServices(service => { if (service.IsReady) { ready++; } });
		Assert.Equal(2, ready);
		Assert.True(SingletonManager.AllServicesReady());

		Object.Destroy(system);
		Engine.RunFrame();
		Assert.Equal(0, SingletonManager.GetTotalNumberOfServices());
	}

	[Fact]
	public void GameEventThroughTheRouterSwitchesTheTranslatorsObject()
	{
		World.Fresh();
		GameEventRouter router = new GameObject("Router").AddComponent<GameEventRouter>();
		GameObject target = new GameObject("Target");
		ActivateObjectReaction hide = new ActivateObjectReaction { TargetObject = target, Activation = false };
		hide.GameEventType.Value = TestGameEvent.Hide;
		GameObject translatorObject = new GameObject("Translator");
		ActivateObjectGameEventTranslator translator = translatorObject.AddComponent<ActivateObjectGameEventTranslator>();
		translator.m_eventTable = new[] { hide };
		Engine.RunFrame();

		router.SendEvent(TestGameEvent.Show, null);
		Assert.True(target.activeSelf);
		router.SendEvent(TestGameEvent.Hide, null);
		Assert.False(target.activeSelf);

		target.SetActive(true);
		Object.Destroy(translatorObject);
		Engine.RunFrame();
		router.SendEvent(TestGameEvent.Hide, null);
		Assert.True(target.activeSelf);
	}
}
