/* Stand-in for the four Windows calls LyncPlus makes through user32.dll: GetParent, GetAncestor,
 * SendMessageW and PostMessageW. Mono loads this libuser32.so in place of user32.dll; each call is
 * handed to the function that managed code registered with SetWindowCalls (WindowCalls.cs). */
#include <stdint.h>

typedef intptr_t (*window_call)(int call, intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam);

static window_call handler;

void SetWindowCalls(window_call call)
{
    handler = call;
}

intptr_t GetParent(intptr_t hwnd)
{
    return handler(0, hwnd, 0, 0, 0);
}

intptr_t GetAncestor(intptr_t hwnd, uint32_t flags)
{
    return handler(1, hwnd, flags, 0, 0);
}

/* Callers pass 32-bit handles and parameters, so only the low halves are read. The reply is
 * returned whole, since it may be a pointer. */
intptr_t SendMessageW(uint32_t hwnd, uint32_t msg, int32_t wparam, int32_t lparam)
{
    return handler(2, hwnd, msg, wparam, lparam);
}

int32_t PostMessageW(uint32_t hwnd, uint32_t msg, int32_t wparam, int32_t lparam)
{
    return (int32_t)handler(3, hwnd, msg, wparam, lparam);
}
