using UnityEngine;

/// <summary>
/// Spawns fireworks at random spots in the upper two thirds of the screen for as long as the object
/// stays active.
/// </summary>
public class SalutEffectScript : MonoBehaviour
{
	private static GameObject _Castle_salute;
	private static GameObject Castle_salute{
		get {
			if (_Castle_salute == null) {				
				_Castle_salute = (GameObject)Resources.Load("Prefabs/Effects/Castle_salute");
			}
			return _Castle_salute;
		}
	}
		
	private int saluteChainId;
	
	void OnEnable(){
		saluteChainId++;
		makeSalute();
	}
	
	private void makeSalute(){
		int chainId = saluteChainId;
		Common.VoidDelegate act = () => {
			if (gameObject.activeInHierarchy && chainId == saluteChainId)
			{
				makeSalute();
			}
		};
		
		GameObject salute_fx = GameObject.Instantiate(Castle_salute) as GameObject;
		salute_fx.transform.parent = transform;
		
		Vector2 random_coords = getRandomCoord();
		salute_fx.transform.position = new Vector3(random_coords.x, random_coords.y, transform.position.z - 5);		
		
		// The next burst is scheduled 0.2 s before this one's particles end, so bursts overlap.
		// The chain stops on the first check after the object is deactivated or re-enabled, and
		// OnEnable starts a new one.
		float delay = salute_fx.GetComponent<ParticleSystem>().startLifetime - 0.2f;
		Initializer.WaitForProcedure(delay, act);
	}
	
	private Vector2 getRandomCoord(){		
		
		float minX , minY, maxX, maxY	;
		
		minX = Initializer.instance.LeftScreenPos();
		minY = Initializer.instance.TopScreenPos();		
		
		maxX = Initializer.instance.LeftScreenPos() + Initializer.instance.GetWorldWidth();
		maxY = Initializer.instance.TopScreenPos() + Initializer.instance.GetWorldHeight()*2/3;
        
		// The x range is pulled in 50 units from each side and the y range pushed out 50 units
		// past each end.
		float randomX = Random.Range( minX + 50 , maxX - 50 );
		float randomY = Random.Range( minY - 50 , maxY + 50);
		
		return new Vector2(randomX, randomY);
	}
}
