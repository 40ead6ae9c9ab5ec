public enum FlyoutType { Login, CreateAccount, ForgotPassword, Gameplay, Input }

public enum PuzzleOptionType { none, rotate90 }

public enum TextureAnimationType { none, rotate, waveUpwards, scale, avatarAnimation, avatarBonePosition, shader_gaussianblur,
  shader_blur, shader_Water, moveX, swing, initialrotation, pivot, waveDownwards, scrollingBackground, clock, waveSwingDownwards, rain, anim, glare, blink,
  smilewhenhappy, softpingpong, shader_Refraction};

public enum LayerType { texture, avatar, shader_Water, particlesystem, border, anim };

/// <summary>
/// length is the count of real entries and must remain last so it can size arrays.
/// </summary>
public enum AchievementType
{
  PostOnMyWall,
  Puzzle1_anim_1_180,
  Puzzle2_anim_2_162,
  Puzzle3_anim_3_150,
  Puzzle10_anim_15_140,
  Puzzle15_anim_21_120,
  length
}

public enum InAppPurchaseType
{
  /// <summary>
  /// With no purchases defined, length is 0.
  /// </summary>
  length
}

public enum PicType
{
  Pictures
}

public enum SoundType { SFX, Music }
public enum SoundName { capture_flag, krock, select_no, select_yes, menu_cancel, menu_change_selection, menu_select }
