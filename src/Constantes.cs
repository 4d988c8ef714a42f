/*
 * Holds three shared static string tags: player, player arrow and enemy.
 */
using UnityEngine;

public class Constantes : MonoBehaviour{

	public static string playerType="player";
	public static string playerArrow="playerArrow";
	public static string enemyType="enemy";
}
