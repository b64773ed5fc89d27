/*
 * Key strings naming tunable settings: controls mode, camera height and distance to target, speed,
 * torque, and the side coefficients for speed, velocity and torque.
 */
namespace Garmerel.Const
{
   public class Settings
   {
      public const string CONTROLS_MODE     = "controls_mode";
      public const string CAMERA_HEIGHT     = "camera_height";
      public const string CAMERA_DIST_TO_TARGET = "cam_dist_to_target";
      public const string SPEED             = "speed";
      public const string SPEED_SIDE_COEFF  = "speed_side_coeff";
      public const string SIDE_VELOCITY_COEFF = "side_velocity_coeff";
      public const string TORQUE            = "torque";
      public const string TORQUE_SIDE_COEFF = "torque_side_coeff";
      public const string APPLY_TORQUE      = "apply_torque";
   }
}
