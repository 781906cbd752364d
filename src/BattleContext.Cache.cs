using System.Collections;
using Definitions;
using MelriLor.Core;

public partial class BattleContext
{
    /// <summary>
    /// Takes the next wave off the list and spawns its opponents, inactive until the battle adds
    /// them; with cachePlayerMonsters the human's team is spawned first, once per battle. After a
    /// replay (ResetBattleFromPosition) WaveNumber points past the waves already fought.
    /// </summary>
    public IEnumerator Cache(bool cachePlayerMonsters)
    {
        MonsterFactory factory = Singleton<MonsterFactory>.Instance;

        if (cachePlayerMonsters && !m_playerResourcesWasAlreadyCached)
        {
            m_playerResourcesWasAlreadyCached = true;

            for (int i = 0; i < PlayerMonsterDefinitions.Count; ++i)
            {
                MonsterRequest request = factory.CreateMonster(PlayerMonsterDefinitions[i]);
                yield return request.Execute(this);
                request.Monster.gameObject.SetActive(false);
                PlayerMonsters.Add(request.Monster);
            }
        }

        int index = WaveNumber - (TotalWaves - m_waves.Count);
        BattleWaveMonsters wave = m_waves[index];
        m_waves.RemoveRange(0, index + 1);
        WaveNumber++;
        m_cachedWaveBattle = wave;

        for (int i = 0; i < wave.OpponentMonsterDefinitions.Count; ++i)
        {
            MonsterRequest request = factory.CreateMonster(wave.OpponentMonsterDefinitions[i]);
            yield return request.Execute(this);
            request.Monster.gameObject.SetActive(false);
            wave.OpponentMonsters.Add(request.Monster);
        }

        wave.IsLoaded = true;
    }
}
