using System;

/// <summary>
/// 가동 단계와 순서를 지정할 수 있는 게임가동 어트리뷰트 클래스입니다.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple=true, Inherited=false)]
public sealed class GameStartAttribute : Attribute, iStartAttribute
{

    /// <summary>
    /// 게임의 가동 단계를 설정하거나 불러올 수 있습니다.
    /// </summary>
    public GameStartStep Step { get; private set; }

    /// <summary>
    /// Exposes the enum's numeric value, so readers of iStartAttribute need not know GameStartStep.
    /// </summary>
    uint iStartAttribute.Step
    {
        get { return (uint)Step; }
    }

    /// <summary>
    /// 게임 가동 단계에서 가동 순서를 설정하거나 불러올 수 있습니다.
    /// 0이면 순서는 무시되고, 1부터 가장 빠르게 가동됩니다.
    /// </summary>
    public uint InnerStep { get; private set; }

    /// <summary>
    /// <see cref="GameStartAttribute"/>의 새 인스턴스를 초기화합니다.
    /// </summary>
    /// <param name="Step">게임의 가동 단계를 지정합니다.</param>
    /// <param name="InnerStep">게임의 가동 단계에서의 가동 순서를 지정합니다.</param>
    public GameStartAttribute(GameStartStep Step, uint InnerStep = 0)
    {
        // A method may carry several of these. InnerStep 0 means no order is set within the step.
        this.Step = Step;
        this.InnerStep = InnerStep;
    }
}
