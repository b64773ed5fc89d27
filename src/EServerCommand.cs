/*
 * Thirteen server command kinds, valued zero through twelve in declaration order.
 */
using System;

[Flags]
public enum EServerCommand {
	Init,
	Join,
	Leave,
	AddMeal,
	RemoveMeal,
	State,
	Boost,
	Sync,
	Tick,
	Notification,
	Drop,
	Collide,
	Pong,
}
