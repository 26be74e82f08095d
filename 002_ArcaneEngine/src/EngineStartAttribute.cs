using System;

/// <summary>
/// 엔진을 가동할 때 사용되는 순서를 관리할 수 있는 어트리뷰트 클래스입니다.
/// 어트리뷰트는 <see cref="EngineInstance"/>의 메서드에서만 사용할 수 있습니다.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple=true, Inherited=false)]
sealed class EngineStartAttribute : Attribute, iStartAttribute
{

    /// <summary>
    /// <see cref="EngineStartStep"/>으로 이루어진 가동 단계를 설정하거나
    /// 호출할 수 있습니다.
    /// </summary>
    public EngineStartStep Step { get; private set; }

    /// <summary>
    /// Exposes the enum's numeric value, so readers of iStartAttribute need not know
    /// EngineStartStep.
    /// </summary>
    uint iStartAttribute.Step
    {
        get { return (uint)Step; }
    }

    /// <summary>
    /// 가동 단계에서 가동 순서를 설정하거나 호출할 수 있습니다.
    /// 0이면 순서는 무시되고, 1부터 가장 빠른 순서로 가동됩니다.
    /// </summary>
    public uint InnerStep { get; private set; }

    /// <summary>
    /// <see cref="EngineStartAttribute"/>의 새 인스턴스를 초기화합니다.
    /// </summary>
    /// <param name="Step">엔진 가동 단계를 지정합니다.</param>
    /// <param name="InnerStep">엔진 가동 단계에서의 순서를 지정합니다.</param>
    public EngineStartAttribute(EngineStartStep Step, uint InnerStep = 0)
    {
        // AllowMultiple lets one method run in several steps. InnerStep 0 leaves its position
        // within the step unordered.
        this.Step = Step;
        this.InnerStep = InnerStep;
    }
}
